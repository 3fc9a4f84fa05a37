/*
 * Compares SSAS content as XML. The constructor loads a canonicalizing XSLT from an embedded
 * resource. CompareSsasContent can run both strings through that transform before handing them to
 * an XmlComparer. HasComparerOption tests the SsasComparerOptions flags to decide which steps run,
 * and a lazily created shared instance sets CanonicalizeFiles and
 * IgnoreStringWhiteSpaceDifferences.
 */
using System.Web.UI;

using Ixvatro.Utility.Compare.Engine;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Xsl;

namespace Ixvatro.Utility.Compare
{
    public class SsasComparer
    {
        private static SsasComparer _defaultSsasComparer;
        private readonly SsasComparerOptions _comparerOptions;
        private readonly XslCompiledTransform _ssasCanonicalizerTransform;

        public static SsasComparer DefaultSsasComparer
        {
            get
            {
                // Built on first access and reused afterwards, so the shared instance loads its
                // XSLT once.
                if (_defaultSsasComparer == null)
                {
                    _defaultSsasComparer = new SsasComparer(SsasComparerOptions.CanonicalizeFiles | SsasComparerOptions.IgnoreStringWhiteSpaceDifferences);
                }

                return _defaultSsasComparer;
            }
        }

        private XslCompiledTransform LoadXslCompiledTransform(string resourcePath)
        {
            var xslt = new XslCompiledTransform();
            // GetManifestResourceStream returns null when the name is not an embedded resource of
            // this assembly, and XmlReader.Create then throws, so construction fails instead of
            // yielding a comparer without a transform.
            xslt.Load(
                XmlReader.Create(GetType().Assembly.GetManifestResourceStream(resourcePath)));
            return xslt;
        }

        public SsasComparer(SsasComparerOptions ssasComparerOptions)
        {
            _comparerOptions = ssasComparerOptions;
            // Must match the embedded resource's full manifest name, including its
            // namespace-qualified path.
            _ssasCanonicalizerTransform = LoadXslCompiledTransform("Ixvatro.Biml.Tests.Xslt.SsasCanonicalizer.xslt");
        }

        private void CompareDirectories(string directoryPath1, string directoryPath2, string fileExtension)
        {
            DirectoryInfo dirInfo1 = new DirectoryInfo(directoryPath1);
            DirectoryInfo dirInfo2 = new DirectoryInfo(directoryPath2);
            CompareDirectories(dirInfo1, dirInfo2, fileExtension);
        }

        private ComparisonMismatch CompareDirectories(DirectoryInfo directoryInfo1, DirectoryInfo directoryInfo2, string fileExtensions)
        {
            return null;
        }

        private void CompareSsasContent(string content1, string content2)
        {
            if (HasComparerOption(SsasComparerOptions.CanonicalizeFiles))
            {
                // Both sides go through the same transform, so differences that canonicalization
                // removes never reach the XML comparison.
                content1 = CompareUtility.ApplyXsltToString(content1, _ssasCanonicalizerTransform);
                content2 = CompareUtility.ApplyXsltToString(content2, _ssasCanonicalizerTransform);
            }

            if (HasComparerOption(SsasComparerOptions.IgnoreStringWhiteSpaceDifferences))
            {

            }

            var xmlComparer = new XmlComparer();
            xmlComparer.Compare(content1, content2);
        }

        private bool HasComparerOption(SsasComparerOptions ssasComparerOption)
        {
            // True only if every bit of the given flag is set; e.g. for options CanonicalizeFiles
            // | IgnoreStringWhiteSpaceDifferences, masking with CanonicalizeFiles gives
            // CanonicalizeFiles back, so the result is true.
            return (_comparerOptions & ssasComparerOption) == ssasComparerOption;
        }
    }
}
