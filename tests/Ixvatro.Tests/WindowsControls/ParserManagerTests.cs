namespace Ixvatro.Tests.WindowsControls
{
    using System;

    using Ixvatro.Windows.Controls.AstFramework;

    using Xunit;

    /// <summary>
    /// ParserManager shows its input and output as formatted XML. (Its compile call is not run here: Mono 6.8's
    /// WindowsBase has no working synchronous Dispatcher.Invoke. Invoke(Action) is missing, so the worker thread fails
    /// to JIT and its MissingMethodException ends the process once a ParserManager is built; Invoke(Delegate, object[])
    /// and BeginInvoke(Delegate, object[]) throw NotImplementedException; Invoke(DispatcherPriority, Delegate) runs the
    /// delegate but never returns to its caller.)
    /// </summary>
    public class ParserManagerTests
    {
        [Fact]
        public void FormatXmlIndentsMarkupAndLeavesOtherTextAsItIs()
        {
            Assert.Equal("<Biml>" + Environment.NewLine + "  <Packages />" + Environment.NewLine + "</Biml>", ParserManager.FormatXml("<Biml><Packages/></Biml>"));
            Assert.Equal("<Biml><Packages>", ParserManager.FormatXml("<Biml><Packages>"));
        }
    }
}
