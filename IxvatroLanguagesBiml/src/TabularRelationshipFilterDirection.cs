/*
 * Two relationship filter directions; BothDirections is 0, so unset fields hold it.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum TabularRelationshipFilterDirection
    {
        BothDirections,
        OneDirection
    }
}
