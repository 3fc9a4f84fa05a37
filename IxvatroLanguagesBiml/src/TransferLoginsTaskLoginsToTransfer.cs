using System;

namespace Ixvatro.Languages.Biml
{
    public enum TransferLoginsTaskLoginsToTransfer
    {
        All,
        SelectedLogins,
        AllLoginsFromSelectedDatabases
    }
}
