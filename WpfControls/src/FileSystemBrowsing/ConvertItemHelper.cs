/*
 * Converts between filesystem items and the text paths or item trails that a breadcrumb control
 * uses. GetPath maps a computer root, drive or directory item to a string. GetTrail starts at a
 * MyComputerData root and walks down through drives and directories to rebuild the chain of items
 * for a path. HandleConvertItem is meant for the breadcrumb's convert-item event and picks the
 * direction of conversion from the requested target type.
 */
namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using ActiproSoftware.Windows.Controls.Navigation;

    public static class ConvertItemHelper
    {
        /// <summary>
        /// Returns the root's fixed display name for the computer item, the drive name (such as
        /// "C:\") for a drive, and the full directory path for a directory. Anything else, null
        /// included, gives an empty string.
        /// </summary>
        public static string GetPath(object item)
        {
            MyComputerData myComputerData = item as MyComputerData;
            if (myComputerData != null)
            {
                return "My Computer";
            }

            DriveData driveData = item as DriveData;
            if (driveData != null)
            {
                return driveData.DriveInfo.Name;
            }

            DirectoryData directoryData = item as DirectoryData;
            if (directoryData != null)
            {
                return directoryData.DirectoryInfo.FullName;
            }

            return string.Empty;
        }

        public static IList GetTrail(object rootItem, object item)
        {
            string path = GetPath(item);

            return GetTrail(rootItem, path);
        }

        /// <summary>
        /// Returns the root, the drive and then the directories in order. It returns null when the
        /// path is empty, when the root is not a MyComputerData, or when a segment cannot be
        /// matched. Example: "C:\Windows\System32" splits into "C:", "Windows" and "System32", and
        /// the trail becomes the root, the drive named "C:\", its Windows directory, then that
        /// directory's System32 child.
        /// </summary>
        public static IList GetTrail(object rootItem, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            MyComputerData myComputerData = rootItem as MyComputerData;
            if (myComputerData != null)
            {
                // Both separator characters are accepted and empty entries are dropped, so a
                // trailing or doubled separator creates no empty segment.
                string[] pathParts = path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                if (pathParts.Length == 0)
                {
                    return null;
                }

                List<object> trail = new List<object>();
                trail.Add(myComputerData);
                // When the first segment equals the root's display name (ignoring case), the
                // result is the root alone and later segments are not examined.
                if (string.Compare("My Computer", pathParts[0], true) != 0)
                {
                    // A path that does not exist is rejected before any drive or directory is
                    // enumerated.
                    if (!Directory.Exists(path))
                    {
                        return null;
                    }

                    // Drive names end with a backslash, so "C:" becomes "C:\" for the comparison.
                    string lookingForDriveName = pathParts[0] + "\\";
                    DriveData context = null;
                    // The loop leaves context set only on a case-insensitive name match; each
                    // drive that does not match resets it to null.
                    foreach (DriveData driveData in myComputerData.Drives)
                    {
                        context = driveData;
                        if (string.Compare(context.DriveInfo.Name, lookingForDriveName, true) == 0)
                        {
                            break;
                        }

                        context = null;
                    }

                    if (context != null)
                    {
                        trail.Add(context);
                        // A path that is only a drive, such as "C:\", yields the root and the
                        // drive.
                        if (pathParts.Length > 1)
                        {
                            DirectoryData directoryData = null;
                            foreach (DirectoryData driveData in context.Directories)
                            {
                                directoryData = driveData;
                                if (string.Compare(directoryData.DirectoryInfo.Name, pathParts[1], true) == 0)
                                {
                                    break;
                                }

                                directoryData = null;
                            }

                            // When the first directory segment has no match, control falls through
                            // to the final return null.
                            if (directoryData != null)
                            {
                                trail.Add(directoryData);
                                // Each later segment is searched among the children of the
                                // directory matched last, so the walk descends one level per
                                // segment.
                                for (int pathIndex = 2; pathIndex < pathParts.Length; pathIndex++)
                                {
                                    bool foundDirectory = false;
                                    foreach (DirectoryData driveData in directoryData.Directories)
                                    {
                                        if (string.Compare(driveData.DirectoryInfo.Name, pathParts[pathIndex], true) == 0)
                                        {
                                            foundDirectory = true;
                                            trail.Add(driveData);
                                            directoryData = driveData;
                                            break;
                                        }
                                    }

                                    // A single unmatched segment discards the whole partial trail.
                                    if (!foundDirectory)
                                    {
                                        return null;
                                    }
                                }

                                return trail;
                            }
                        }
                        else
                        {
                            return trail;
                        }
                    }
                }
                else
                {
                    return trail;
                }
            }

            return null;
        }

        /// <summary>
        /// For a path request, the explicit item is used, or failing that the last element of the
        /// supplied trail. For a trail request, a supplied path takes precedence over the item.
        /// When neither resolves, e.Trail keeps its previous value instead of being set to null.
        /// </summary>
        public static void HandleConvertItem(object sender, BreadcrumbConvertItemEventArgs e)
        {
            if (e.TargetType == BreadcrumbConvertItemTargetType.Path)
            {
                object item = e.Item;
                if (item == null && e.Trail != null && e.Trail.Count > 0)
                {
                    item = e.Trail[e.Trail.Count - 1];
                }

                e.Path = GetPath(item);
            }
            else if (BreadcrumbConvertItemTargetType.Trail == e.TargetType)
            {
                IList trail = null;
                if (e.Path != null)
                {
                    trail = GetTrail(e.RootItem, e.Path);
                }
                else if (e.Item != null)
                {
                    trail = GetTrail(e.RootItem, e.Item);
                }

                if (trail == null)
                {
                    return;
                }

                e.Trail = trail;
            }
        }
    }
}
