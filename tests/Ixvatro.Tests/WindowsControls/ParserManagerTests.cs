namespace Ixvatro.Tests.WindowsControls
{
    using System;

    using Ixvatro.Windows.Controls.AstFramework;

    using Xunit;

    /// <summary>
    /// ParserManager shows its input and output as formatted XML. (Its compile call runs on a worker thread that
    /// talks to the UI through Dispatcher.Invoke/BeginInvoke; Mono's dispatcher does not run invokes posted into a
    /// pushed frame, so that path is followed through the code, not run here.)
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
