using System;

namespace Ixvatro.Languages.Biml
{
    public enum TransferLoginsTaskLoginsToTransfer
    {
        SelectedLogins,
        All,
        AllLoginsFromSelectedDatabases
    }
}
