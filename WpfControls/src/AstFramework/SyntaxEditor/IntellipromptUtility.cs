/*
 * Builds IntelliPrompt completion items that list the folders and files under a typed path, and
 * adds filters that show or hide them by where the path is anchored. Rooted text is listed on its
 * own and tagged AbsolutePath. Relative text is listed twice, once against the BIML file's
 * directory (CurrentFile) and once against the executing assembly's directory
 * (BimlStudioInstallation). Each tag string given to an item is the key that a filter in
 * AddFileSystemCompletionFilters compares against. The filter icons come from application
 * resources when the type is first initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System.Windows.Media;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class IntellipromptUtility
    {
        /// <summary>
        /// FindResource looks these keys up on the running WPF Application; the "as" cast gives
        /// null for a resource that is not an ImageSource.
        /// </summary>
        private static ImageSource _cachedAbsolutePathImage = System.Windows.Application.Current.FindResource("bimlEditorFileCompletionListAbsolutePath") as ImageSource;
        private static ImageSource _cachedCurrentFileImage = System.Windows.Application.Current.FindResource("bimlEditorFileCompletionListCurrentFile") as ImageSource;
        private static ImageSource _cachedProjectFileImage = System.Windows.Application.Current.FindResource("bimlEditorFileCompletionListProjectFile") as ImageSource;
        private static ImageSource _cachedBimlStudioInstallationImage = System.Windows.Application.Current.FindResource("bimlEditorFileCompletionListBimlStudioInstallation") as ImageSource;

        public static IEnumerable<CompletionItem> GetFileSystemCompletionItems(string bimlFileDirectory, string pathText)
        {
            List<CompletionItem> directories = new List<CompletionItem>();
            List<CompletionItem> files = new List<CompletionItem>();

            // For text such as "C:\Data" no base directory is used.
            if (Path.IsPathRooted(pathText))
            {
                GetFileSystemCompletionItems(directories, files, "AbsolutePath", null, pathText);
            }
            else
            {
                // Either base may yield a listing, so the two results are OR-ed; a ".." entry
                // appears if at least one listed directory has a parent.
                bool isParent = GetFileSystemCompletionItems(directories, files, "CurrentFile", bimlFileDirectory, pathText);
                isParent |= GetFileSystemCompletionItems(directories, files, "BimlStudioInstallation", Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), pathText);

                if (isParent)
                    directories.Insert(0, new CompletionItem("..", new CommonImageSourceProvider(CommonImage.FolderClosed), new PlainTextContentProvider("Parent Directory"), "..\\", string.Empty, null));
            }

            // Union keeps all directories ahead of all files in the result.
            return directories.Union(files);
        }

        /// <summary>
        /// Adds subfolder items whose insertion text ends in "\" and file items inserted by bare
        /// name, all carrying the given tag. Returns true only when the combined path names an
        /// existing directory that has a parent.
        /// </summary>
        public static bool GetFileSystemCompletionItems(List<CompletionItem> directoryCompletionItems, List<CompletionItem> fileCompletionItems, string tag, string basePath, string relativePath)
        {
            string path;

            try
            {
                // Path.Combine returns relativePath unchanged when that path is rooted.
                path = string.IsNullOrEmpty(basePath) ? relativePath : Path.Combine(basePath, relativePath);
            }
            catch (Exception)
            {
                // If combining throws, the base directory itself is listed; with a null base,
                // DirectoryInfo(null) then throws and the method returns false.
                path = basePath;
            }

            try
            {
                var directoryInfo = new DirectoryInfo(path);
                if (directoryInfo.Exists)
                {
                    foreach (var subDir in directoryInfo.GetDirectories())
                    {
                        directoryCompletionItems.Add(new CompletionItem(subDir.Name, new FileSystemImageSourceProvider(subDir.FullName), new PlainTextContentProvider(subDir.FullName), subDir.Name + "\\", string.Empty, tag));
                    }

                    foreach (var subFile in directoryInfo.GetFiles())
                    {
                        fileCompletionItems.Add(new CompletionItem(subFile.Name, new FileSystemImageSourceProvider(subFile.FullName), new PlainTextContentProvider(subFile.FullName), subFile.Name, string.Empty, tag));
                    }

                    // A drive root such as "C:\" has no parent, so no ".." entry is offered for
                    // it.
                    return directoryInfo.Parent != null;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Adds four filters in the "PathTypes" group; each keeps the items whose Tag equals its
        /// string. Only "Relative To Current File" starts inactive.
        /// </summary>
        public static void AddFileSystemCompletionFilters(CompletionSession session)
        {
            session.Filters.Add(new CompletionFilter("Relative To Current File", (mysession, item) => { return "CurrentFile".Equals(item.Tag); }) { DisplayMode = CompletionFilterDisplayMode.Affected, GroupName = "PathTypes", ToolTip = "Relative To Current File", IsActive = false, Content = new System.Windows.Controls.Image() { Width = 16, Height = 16, Source = _cachedCurrentFileImage } });
            session.Filters.Add(new CompletionFilter("Relative To BimlStudio Project File", (mysession, item) => { return "ProjectFile".Equals(item.Tag); }) { DisplayMode = CompletionFilterDisplayMode.Affected, GroupName = "PathTypes", ToolTip = "Relative To BimlStudio Project File", IsActive = true, Content = new System.Windows.Controls.Image() { Width = 16, Height = 16, Source = _cachedProjectFileImage } });
            session.Filters.Add(new CompletionFilter("Relative To BimlStudio Installation", (mysession, item) => { return "BimlStudioInstallation".Equals(item.Tag); }) { DisplayMode = CompletionFilterDisplayMode.Affected, GroupName = "PathTypes", ToolTip = "Relative To BimlStudio Installation", IsActive = true, Content = new System.Windows.Controls.Image() { Width = 16, Height = 16, Source = _cachedBimlStudioInstallationImage } });
            session.Filters.Add(new CompletionFilter("Absolute Path", (mysession, item) => { return "AbsolutePath".Equals(item.Tag); }) { DisplayMode = CompletionFilterDisplayMode.Affected, GroupName = "PathTypes", ToolTip = "Absolute Path", IsActive = true, Content = new System.Windows.Controls.Image() { Width = 16, Height = 16, Source = _cachedAbsolutePathImage } });
        }

    }
}
