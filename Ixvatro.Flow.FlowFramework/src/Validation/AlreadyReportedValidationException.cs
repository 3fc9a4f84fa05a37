using System.Runtime.Serialization;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    /// <summary>
    /// An exception that means that an exception has already been reported and added
    /// to the current validation reporter.  This type of exception exists because after
    /// reporting something like a parsing error, there is no longer an ability to continue
    /// on along without throwing an exception, therefore we can wrap that in an
    /// AlreadyReportedValidationException.
    /// </summary>
    [System.Serializable]
    public class AlreadyReportedValidationException : System.Exception
    {
        public string AffectedFileName { get; set; }

        public string AffectedResourceAssembly { get; set; }

        public string AffectedResourcePath { get; set; }

        /// <summary>
        /// The file name wins; otherwise the assembly and resource path are joined by a backslash,
        /// so "Lib.dll" and "Res/a.biml" give "Lib.dll\Res/a.biml". Returns null when there is no
        /// file name and the resource pair is incomplete.
        /// </summary>
        public string AffectedFileString
        {
            get
            {
                if (!string.IsNullOrEmpty(AffectedFileName))
                {
                    return AffectedFileName;
                }
                if (!string.IsNullOrEmpty(AffectedResourceAssembly) && !string.IsNullOrEmpty(AffectedResourcePath))
                {
                    return AffectedResourceAssembly + @"\" + AffectedResourcePath;
                }
                return null;
            }
        }

        public AlreadyReportedValidationException() { }

        public AlreadyReportedValidationException(string message) : base(message) { }

        public AlreadyReportedValidationException(string message, System.Exception innerException) : base(message, innerException) { }

        protected AlreadyReportedValidationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Wraps an exception whose problem is already in the reporter, and gives it a fixed
        /// message.
        /// </summary>
        public AlreadyReportedValidationException(System.Exception innerException)
        : base("Already reported exception Resulted in termination of build", innerException) { }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            // The base exception data is written first, then the three affected-location
            // properties under keys equal to their names.
            base.GetObjectData(info, context);

            info.AddValue("AffectedFileName", AffectedFileName);
            info.AddValue("AffectedResourceAssembly", AffectedResourceAssembly);
            info.AddValue("AffectedResourcePath", AffectedResourcePath);
        }
    }
}
