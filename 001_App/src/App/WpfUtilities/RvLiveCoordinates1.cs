using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace App.WpfUtilities
{
    /// <summary>
    /// Bounds stores the edges of a rectangle
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Bounds
    {
        /// <summary>
        /// Left edge
        /// </summary>
        public int Left;

        /// <summary>
        /// Top edge
        /// </summary>
        public int Top;

        /// <summary>
        /// Right edge
        /// </summary>
        public int Right;

        /// <summary>
        /// Bottom edge
        /// </summary>
        public int Bottom;

        /// <summary>
        /// Struct for the edges of a rectangle
        /// </summary>
        /// <param name="minX"></param>
        /// <param name="minY"></param>
        /// <param name="maxX"></param>
        /// <param name="maxY"></param>
        public Bounds(int minX, int minY, int maxX, int maxY)
        {
            Left = minX;
            Top = minY;
            Right = maxX;
            Bottom = maxY;
        }
    }

    /// <summary>
    /// Coordinates stores the position
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Coordinates
    {
        /// <summary>
        /// Struct for an API pointX
        /// </summary>
        public int X;

        /// <summary>
        /// Struct for an API pointY
        /// </summary>
        public int Y;

        /// <summary>
        /// Struct for an API point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public Coordinates(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// WindowPlacementHelper class
    /// </summary>
    public static class WindowPlacementHelper
    {
        /// <summary>
        /// These values match the Win32 show commands SW_SHOWNORMAL and SW_SHOWMINIMIZED.
        /// </summary>
        private const int showNormal = 1;
        private const int showMinimized = 2;

        /// <summary>
        /// Sets the place of the window
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="windowPlacement"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref DataBlock windowPlacement);

        /// <summary>
        /// Gets the place of the window
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="lpwndpl"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out DataBlock lpwndpl);

        /// <summary>
        /// Restore method
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <param name="value"></param>
        public static void RestorePlacement(IntPtr windowHandle, string value)
        {
            // A null or empty value means nothing was saved, so the window keeps its current
            // placement.
            if (string.IsNullOrEmpty(value)) return;
            DataBlock wPlacement;
            byte[] pByte = lEncoding.GetBytes(value);
            try
            {
                using (MemoryStream stream = new MemoryStream(pByte))
                {
                    wPlacement = (DataBlock)wSerializer.Deserialize(stream);
                }
                // The size is taken from the marshalled struct and not from the stored XML, so it
                // always matches this process's layout.
                wPlacement.FirstValue = Marshal.SizeOf(typeof(DataBlock));
                wPlacement.SecondValue = 0;
                // A saved minimized state is restored as normal, so the window never reopens
                // minimized.
                wPlacement.ThirdValue = (wPlacement.ThirdValue == showMinimized ? showNormal : wPlacement.ThirdValue);
                SetWindowPlacement(windowHandle, ref wPlacement);
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        /// <summary>
        /// Store method
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <returns></returns>
        public static string SavePlacement(IntPtr windowHandle)
        {
            DataBlock wPlacement;
            GetWindowPlacement(windowHandle, out wPlacement);
            using (MemoryStream stream = new MemoryStream())
            {
                // The XML is written as UTF-8 bytes into the memory stream and then decoded back
                // to a string with UTF-8.
                using (XmlTextWriter xmlTextStream = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    wSerializer.Serialize(xmlTextStream, wPlacement);
                    var result = stream.ToArray();
                    return lEncoding.GetString(result);
                }
            }
        }

        private static Encoding lEncoding = new UTF8Encoding();
        private static XmlSerializer wSerializer = new XmlSerializer(typeof(DataBlock));
    }

    /// <summary>
    /// XmlFileStore class
    /// </summary>
    public class XmlFileStore
    {
        /// <summary>
        /// SaveXml method
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sett"></param>
        public static void SaveXml(string path, object sett)
        {
            // StreamWriter replaces any existing file at this path.
            using (StreamWriter writer = new StreamWriter(path))
            {
                var serializer = new XmlSerializer(sett.GetType());
                serializer.Serialize(writer, sett);
            }
        }

        /// <summary>
        /// LoadXml method
        /// </summary>
        /// <typeparam name="A"></typeparam>
        /// <param name="path"></param>
        /// <param name="discriminator"></param>
        /// <returns></returns>
        public static A LoadXml<A>(string path, string discriminator)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(path);
            // The root element must carry the type's simple name, and its first child's inner text
            // must equal the discriminator. Otherwise default(A) is returned, which is null for
            // reference types.
            var settRoot = doc.SelectSingleNode(typeof(A).Name.ToString());
            if (settRoot == null) return default(A);
            var discNode = settRoot.FirstChild;
            if (discNode == null) return default(A);
            if (discNode.InnerText != discriminator) return default(A);
            // Once those checks pass, the file is opened a second time to deserialize it.
            using (StreamReader stream = new StreamReader(path))
            {
                var serializer = new XmlSerializer(typeof(A));
                return (A)serializer.Deserialize(stream);
            }
        }
    }
}
