/*
 * Names the two encryption algorithm choices for message queue tasks.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MessageQueueTaskEncryptionAlgorithm
    {
        RC2,
        RC4
    }
}
