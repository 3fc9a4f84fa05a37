/*
 * Resolves assemblies, types, embedded resources and file paths for a caller named by a report
 * identifier, and sends failures to an optional IReporter. An instance fixes that context
 * (assemblies, parent bundle, base path, reporter), and each instance method forwards it to a
 * static counterpart, which can also be called directly. Files inside a parent bundle are named by
 * *BUNDLE* plus a path relative to the bundle's FilePath. GetAmbiguousFilePath produces such
 * names, and GetBundleResolvedPath and GetBundleFile map them back to the full paths of entries in
 * IBundleFile.Files. Most lookups return null on failure rather than throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Globalization;
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.Extensions;
using Ixvatro.Windows.Controls;

namespace Ixvatro.Utility.Files
{
    public class PathResolver
    {
        /// <summary>
        /// Marks a path as lying inside the parent bundle. The prefix and the one separator
        /// character after it are stripped to get the bundle-relative part.
        /// </summary>
        private const string BundlePathPrefix = "*BUNDLE*";

        public string ReportIdentifier { get; private set; }
        public Assembly FrameworkAssembly { get; private set; }
        public Assembly LanguageAssembly { get; private set; }
        public Assembly BaseResourceAssembly { get; private set; }
        public IBundleFile ParentBundleFile { get; private set; }
        public string BasePath { get; private set; }
        public IReporter Reporter { get; private set; }

        /// <summary>
        /// Nothing is checked here. A null assembly matters only when a method that uses it runs,
        /// and a null reporter just suppresses reports.
        /// </summary>
        public PathResolver(string reportIdentifier, Assembly frameworkAssembly, Assembly languageAssembly, Assembly baseResourceAssembly, 
            IBundleFile parentBundleFile, string basePath, IReporter reporter)
        {
            ReportIdentifier = reportIdentifier;
            FrameworkAssembly = frameworkAssembly;
            LanguageAssembly = languageAssembly;
            BaseResourceAssembly = baseResourceAssembly;
            ParentBundleFile = parentBundleFile;
            BasePath = basePath;
            Reporter = reporter;
        }

        public Assembly GetAssembly(string languageAssemblyName)
        {
            // Passes null for basePath, so BasePath is not searched. The candidates are the name
            // as given, the framework assembly's folder, and then a load by display name.
            return GetAssembly(ReportIdentifier, FrameworkAssembly, languageAssemblyName, null, Reporter);
        }

        public Type LoadType(string typeName)
        {
            return LoadType(ReportIdentifier, LanguageAssembly, typeName, Reporter);
        }

        public string GetResourceText(string resourcePath)
        {
            return GetResourceText(ReportIdentifier, BaseResourceAssembly, resourcePath, Reporter);
        }

        public string GetResourceText(Assembly baseResourceAssembly, string resourcePath)
        {
            return GetResourceText(ReportIdentifier, baseResourceAssembly, resourcePath, Reporter);
        }

        public string GetAmbiguousFilePathText(string ambiguousPath)
        {
            return GetAmbiguousFilePathText(ReportIdentifier, BasePath, FrameworkAssembly, ParentBundleFile, ambiguousPath, Reporter);
        }

        public string GetAmbiguousFilePath(string ambiguousPath)
        {
            return GetAmbiguousFilePath(ReportIdentifier, BasePath, FrameworkAssembly, ParentBundleFile, ambiguousPath, Reporter);
        }

        /// <summary>
        /// Candidates are tried in order: the expanded name as a file path, the folder of
        /// relativeAssembly, basePath, and then Assembly.Load as a display name unless
        /// disableGacLoadAttempt is set. Every failure is reported, and null is returned.
        /// </summary>
        public static Assembly GetAssembly(string reportIdentifier, Assembly relativeAssembly, string languageAssemblyName,
            string basePath, IReporter reporter, bool disableGacLoadAttempt = false)
        {
            Assembly languageAssembly = null;

            // Expands %NAME% style environment variable references before any candidate is built.
            string ambiguousPath = Environment.ExpandEnvironmentVariables(languageAssemblyName);

            // detect relative path to framework project
            var baseDirectory = Path.GetDirectoryName(new Uri(relativeAssembly.CodeBase).LocalPath);

            string errorMessage = String.Format(CultureInfo.CurrentCulture,
                "{0} could not find the specified language assembly: {1}",
                reportIdentifier, languageAssemblyName);

            string suggestions = String.Format(CultureInfo.CurrentCulture,
                "Supply one of the following for the language assembly: absolute path, path relative to working directory, path relative to {0}, display name of assembly",
                baseDirectory);

            try
            {
                // Path.Combine returns ambiguousPath unchanged when it is rooted, so an absolute
                // name makes this candidate the same as the first one.
                string relativePath = Path.Combine(baseDirectory, ambiguousPath);
                // A null, empty or whitespace basePath skips this candidate.
                string relativeBasePath = String.IsNullOrWhiteSpace(basePath) ? null : Path.Combine(basePath, ambiguousPath);

                if (File.Exists(ambiguousPath))
                {
                    languageAssembly = Assembly.LoadFrom(ambiguousPath);
                }
                else if (File.Exists(relativePath))
                {
                    languageAssembly = Assembly.LoadFrom(relativePath);
                }
                else if (relativeBasePath != null && File.Exists(relativeBasePath))
                {
                    languageAssembly = Assembly.LoadFrom(relativeBasePath);
                }
                else if (!disableGacLoadAttempt)
                {
                    // try to load it by version from the GAC
                    languageAssembly = Assembly.Load(ambiguousPath);
                }
            }
            catch (Exception ex)
            {
                // Any load error, such as a bad image or an unresolvable display name, is reported
                // with its exception. languageAssembly stays null, so the check below reports
                // again without the exception.
                reporter?.ReportError(null, null, -1, -1, ex, errorMessage, suggestions);
            }

            // Covers the case where nothing was found and no exception was raised, for example
            // when disableGacLoadAttempt is set and no file matches.
            if (languageAssembly == null)
                reporter?.ReportError(null, null, -1, -1, null, errorMessage, suggestions);

            return languageAssembly;
        }

        public static Type LoadType(string reportIdentifier, Assembly languageAssembly, string typeName, IReporter reporter)
        {
            // Assembly.GetType(string) returns null rather than throwing when the type is missing.
            // The name must be namespace-qualified, and nested types use '+'.
            Type type = languageAssembly.GetType(typeName);

            // Without a reporter, a missing type returns null silently.
            if (type == null && reporter != null)
            {
                string errorMessage = String.Format(CultureInfo.CurrentCulture,
                    "{0} could not find the specified type: {1}",
                    reportIdentifier, typeName);

                string suggestions = String.Format(CultureInfo.CurrentCulture,
                    "Supply a valid type name from assembly '{0}'",
                        languageAssembly.FullName);

                reporter.ReportError(null, null, -1, -1, null, errorMessage, suggestions);
            }

            return type;
        }

        public static string GetResourceText(string reportIdentifier, Assembly assembly, string resourcePath, IReporter reporter)
        {
            // A null or blank resource path returns null without any report.
            if (!StringChecker.IsNullOrWhiteSpace(resourcePath))
            {
                // GetManifestResourceStream returns null for an unknown name; a using block
                // accepts null and simply skips disposal.
                using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                            return sr.ReadToEnd();
                    }
                    else if (reporter != null)
                    {
                        string errorMessage = String.Format(CultureInfo.CurrentCulture,
                            "{0} could not find the specified embedded resource: {1}",
                            reportIdentifier, resourcePath);

                        string suggestions = String.Format(CultureInfo.CurrentCulture,
                            "Supply a valid type name from assembly '{0}'", assembly.FullName);

                        reporter.ReportError(null, null, -1, -1, null, errorMessage, suggestions);
                    }
                }
            }

            return null;
        }

        public static string GetAmbiguousFilePathText(string reportIdentifier, string basePath, Assembly relativeAssembly, 
            IBundleFile parentBundleFile, string ambiguousPath, IReporter reporter)
        {
            // All searching and reporting happen in GetAmbiguousFilePath. A null result means
            // nothing was found or an exception was swallowed.
            string path = GetAmbiguousFilePath(reportIdentifier, basePath, relativeAssembly, parentBundleFile, ambiguousPath, reporter);

            if (path != null)
            {
                if (parentBundleFile != null)
                {
                    // A path without the bundle prefix comes back unchanged, so a disk path also
                    // matches a bundle entry whose FilePath is identical.
                    string fullPath = GetBundleResolvedPath(parentBundleFile, path);
                    // String equality here is ordinal and case-sensitive, so entry FilePath values
                    // must match the resolved path exactly.
                    var embeddedFile = parentBundleFile.Files.FirstOrDefault(i => i.FilePath == fullPath);

                    if (embeddedFile != null)
                        return embeddedFile.Text;
                }

                // A bundle-prefixed path with no matching entry, or with no parent bundle, returns
                // null instead of being read from disk.
                if (IsBundleFilePath(path))
                    return null;

                // Read errors from File.ReadAllText are not caught here and reach the caller.
                return File.ReadAllText(path);
            }

            return null;
        }
        
        /// <summary>
        /// Order: a bundle-prefixed path is returned as is, without checking that it exists. Then
        /// come the expanded path, basePath, the folder of relativeAssembly, the parent bundle and
        /// the working directory, and the first hit wins. Any exception, including one from a null
        /// ambiguousPath, returns null without a report. A path found as given is returned in full,
        /// so a relative one does not depend on the working directory of whoever reads it later.
        /// </summary>
        public static string GetAmbiguousFilePath(string reportIdentifier, string basePath, Assembly relativeAssembly, 
            IBundleFile parentBundleFile, string ambiguousPath, IReporter reporter)
        {
            try
            {
                // The expanded form is used for disk lookups, while the bundle-prefix test and the
                // bundle candidate below use the unexpanded ambiguousPath.
                string expandedPath = Environment.ExpandEnvironmentVariables(ambiguousPath);

                // allow paths to be retrieved out of predefined bundles
                if (ambiguousPath.StartsWith(BundlePathPrefix))
                    return ambiguousPath;
                else if (File.Exists(expandedPath))
                    return Path.GetFullPath(expandedPath);

                // Collects each location tried, with each fragment starting with ", ", so they can
                // be appended to the suggestion text.
                StringBuilder errorSb = new StringBuilder();

                if (basePath != null)
                {
                    string relativeBasePath = Path.Combine(basePath, expandedPath);
                    // This candidate is returned as combined, without Path.GetFullPath, so it
                    // stays relative if basePath is relative.
                    if (File.Exists(relativeBasePath))
                        return relativeBasePath;
                    errorSb.AppendFormat(CultureInfo.InvariantCulture, ", path relative to '{0}'", basePath);
                }

                if (relativeAssembly != null)
                {
                    string relativeAssemblyPath = Path.Combine(Path.GetDirectoryName(relativeAssembly.Location), expandedPath);
                    if (File.Exists(relativeAssemblyPath))
                        return relativeAssemblyPath;
                    errorSb.AppendFormat(CultureInfo.InvariantCulture, ", path relative to '{0}'", Path.GetDirectoryName(relativeAssembly.Location));
                }

                if (basePath != null && parentBundleFile != null)
                {
                    string candidateBundlePath;

                    // If basePath is itself a bundle path, it is first turned into a full path;
                    // otherwise it is taken relative to the bundle's FilePath. Example: bundle
                    // FilePath C:\b\pack, basePath sub and ambiguousPath a.txt give
                    // C:\b\pack\sub\a.txt.
                    if (basePath.StartsWith(BundlePathPrefix))
                        candidateBundlePath = Path.GetFullPath(Path.Combine(GetBundleResolvedPath(parentBundleFile, basePath), ambiguousPath));
                    else
                        candidateBundlePath = Path.GetFullPath(Path.Combine(parentBundleFile.FilePath, Path.Combine(basePath, ambiguousPath)));

                    // Path.GetFullPath above collapses ".." segments, so the candidate is compared
                    // against the entries in normalized full form.
                    if (parentBundleFile.Files.Any(i => i.FilePath == candidateBundlePath))
                    {
                        var bundleRelativePath = PathFunctions.TryMakePathRelativeTo(parentBundleFile.FilePath, candidateBundlePath);
                        // The relative part is joined after the prefix with a directory separator,
                        // which is the one character that GetBundleResolvedPath and GetBundleFile
                        // skip after the prefix.
                        return Path.Combine(BundlePathPrefix, bundleRelativePath);
                    }

                    errorSb.AppendFormat(CultureInfo.InvariantCulture, ", path relative to parent bundle");
                }

                string currentWorkingDirectory = Environment.CurrentDirectory;
                if (!String.IsNullOrWhiteSpace(currentWorkingDirectory))
                {
                    string currentDirectoryPath = Path.Combine(currentWorkingDirectory, expandedPath);
                    if (File.Exists(currentDirectoryPath))
                        return currentDirectoryPath;

                    errorSb.AppendFormat(CultureInfo.InvariantCulture, ", path relative to the current working directory '{0}'", currentWorkingDirectory);
                }

                // Reached only when no candidate matched. Example: with basePath C:\base and no
                // assembly or bundle, the suggestion lists absolute path, path relative to working
                // directory, path relative to 'C:\base', and the current working directory.
                if (reporter != null)
                {
                    string errorMessage = String.Format(CultureInfo.CurrentCulture,
                        "{0} could not find the specified file path: {1}",
                        reportIdentifier, ambiguousPath);

                    string suggestions = String.Format(CultureInfo.CurrentCulture,
                        "Supply one of the following for the file path: absolute path, path relative to working directory{0}.",
                            errorSb);

                    reporter.ReportError(null, null, -1, -1, null, errorMessage, suggestions);
                }
            }
            catch (Exception)
            {
                // ignore unhandled errors
            }

            return null;
        }

        public static bool IsBundleFilePath(string filePath)
        {
            return filePath != null && filePath.StartsWith(BundlePathPrefix);
        }

        public static ITextFile GetBundleFile(IBundleFile parentBundleFile, string filePath)
        {
            if (parentBundleFile != null && filePath != null && filePath.StartsWith(BundlePathPrefix))
            {
                // Example: FilePath C:\b\pack and *BUNDLE*\sub\a.txt give C:\b\pack\sub\a.txt. A
                // path that is exactly the prefix leaves no character to skip, so Substring
                // throws.
                string bundleFilePath = Path.Combine(parentBundleFile.FilePath, filePath.Substring(BundlePathPrefix.Length + 1));
                return parentBundleFile.Files.FirstOrDefault(i => i.FilePath == bundleFilePath);
            }

            return null;
        }

        public static string GetBundleResolvedPath(IBundleFile parentBundleFile, string filePath)
        {
            // Paths without the prefix, and any path when parentBundleFile is null, are returned
            // unchanged.
            if (parentBundleFile != null && filePath != null && filePath.StartsWith(BundlePathPrefix))
                return Path.Combine(parentBundleFile.FilePath, filePath.Substring(BundlePathPrefix.Length + 1));
            else
                return filePath;
        }
    }
}
