/*
 * Finds WPF elements of a given type by walking the element tree, and shows a folder picker
 * dialog. FindAncestor climbs parent by parent through GetParentObject, which handles content
 * elements as well as visuals. FindDescendants and FindFirstDescendant search the visual tree
 * depth-first by recursion. PickFolder builds its dialog with CreateFolderDialog and returns the
 * chosen path.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using de = System.Xml.Serialization.XmlSerializer;
using re = System.Xml.Serialization.XmlSerializationReader;
using we = System.Xml.Serialization.XmlSerializationWriter;
using System.Security.Cryptography;

namespace App.WpfUtilities
{
    public static class WpfExtensions
    {
        #region Extensions

        #region WPF

#nullable enable
        /// <summary>
        /// The start element itself is never tested, because the loop moves to the parent before
        /// the type check. It returns null when no ancestor matches or the input is null.
        /// </summary>
        public static A? FindAncestor<A>(this DependencyObject a) where A : DependencyObject
        {
            if (a != null)
            {
                var parent = a as DependencyObject;

                do
                {
                    parent = parent.GetParentObject();

                    if (parent is A aP)
                        return parent as A;

                } while (parent != null);
            }
            return null;
        }

        /// <summary>
        /// Content elements such as text runs are not visuals, and VisualTreeHelper.GetParent
        /// accepts only visuals. They take their parent from ContentOperations.GetParent, or else
        /// from the logical Parent of a FrameworkContentElement.
        /// </summary>
        private static DependencyObject? GetParentObject(this DependencyObject a)
        {
            if (a == null)
                return null;

            if (a is ContentElement)
            {
                var parent = ContentOperations.GetParent(a as ContentElement);

                if (parent != null)
                    return parent;

                else if (a is FrameworkContentElement aFCE)
                    return aFCE.Parent;

                return null;
            }
            return VisualTreeHelper.GetParent(a);
        }

        /// <summary>
        /// It returns null for a null input and an empty list for an element with no children.
        /// Matches come in depth-first pre-order, so a parent of type A precedes its own matching
        /// children.
        /// </summary>
        public static List<A>? FindDescendants<A>(this DependencyObject a) where A : DependencyObject
        {
            if (a != null)
            {
                List<A> retList = new List<A>();

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(a); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(a, i);

                    // A child of type A is added; the search goes on through every child's subtree,
                    // so all inner elements of type A are found.
                    A? child_asA = child as A;

                    if (child_asA != null)
                    {
                        retList.Add(child_asA);
                    }

                    retList.AddRange(child.FindDescendants<A>() ?? new List<A>());
                }

                return retList;
            }
            return null;
        }

        /// <summary>
        /// Each child is checked before its subtree, so the search is depth-first. A match anywhere
        /// under child 0 wins over a direct match at child 1, even if that one is shallower.
        /// </summary>
        public static A? FindFirstDescendant<A>(this DependencyObject a) where A : DependencyObject
        {
            if (a != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(a); i++)
                {
                    var child = VisualTreeHelper.GetChild(a, i);

                    var child_asA = child as A
                                    ?? child.FindFirstDescendant<A>();

                    if (child_asA != null)
                    {
                        return child_asA;
                    }
                }
            }
            return null;
        }
#nullable disable

        #endregion

        #endregion

        #region Methods

#nullable enable
        /// <summary>
        /// It returns the selected path only when the dialog reports Ok. Cancel or closing the
        /// dialog gives null.
        /// </summary>
        public static string? PickFolder(string a)
        {
            var folderDialog = CreateFolderDialog(a);

            if (folderDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                return folderDialog.FileName;

            return null;
        }
#nullable disable

        #endregion

        #region Extensions

        #region Dialogs
        #region Methods

        /// <summary>
        /// With b left at true the dialog picks folders. Multiselect is off, so FileName holds the
        /// single chosen path.
        /// </summary>
        private static Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog CreateFolderDialog(string a, bool b = true)
        {
            var c = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog()
            {
                Title = a,
                IsFolderPicker = b,

                InitialDirectory = global::Resources.StringTable.Lookup209(),
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                DefaultDirectory = global::Resources.StringTable.Lookup209(),
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true,
            };
            return c;
        }

        #endregion
        #endregion

        #endregion
    }
}
