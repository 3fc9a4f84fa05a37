/*
 * FTP task operations; Receive is the only member, so it is also the default value.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum FtpTaskOperation
    {
        Receive
    }
}
