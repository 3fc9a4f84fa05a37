/*
 * Application base that exposes plugin assembly names, a splash screen and a force-exit command,
 * each settable only by derived classes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Utility.Plugin;
using Ixvatro.Windows.Controls.Commands;

namespace Ixvatro.Windows.Controls.App
{
    public class ApplicationBase : Application
    {
        public IEnumerable<string> PluginAssemblies { get; protected set; }
        public SplashScreen SplashScreen { get; protected set; }
        public ICommand ForceExit { get; protected set; }
    }
}
