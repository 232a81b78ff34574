/*
 * Hands out one shared, lazily created bitmap per icon name, each a blank square of the size its
 * property passes. Every property goes through Get, which creates the bitmap on the first request
 * and returns the cached instance afterwards.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// The shared icons. They are blank placeholders of the icon's size (16, 32 or 48 pixels),
    /// one instance per name.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// Keyed by name alone; entries are never removed, so each bitmap lives for the rest of the
        /// process.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> s_images = new Dictionary<string, Bitmap>();

        public static Image Indeterminate { get { return Get("Indeterminate", 16); } }
        public static Image Warning { get { return Get("Warning", 16); } }
        public static Image Search { get { return Get("Search", 16); } }
        public static Image Stop { get { return Get("Stop", 16); } }
        public static Image ExpandDown { get { return Get("ExpandDown", 16); } }
        public static Image ExpandUp { get { return Get("ExpandUp", 16); } }
        public static Image Refresh { get { return Get("Refresh", 16); } }
        public static Image FolderUp { get { return Get("FolderUp", 16); } }
        public static Image Folder { get { return Get("Folder", 16); } }
        public static Image Folder_Large { get { return Get("Folder_Large", 32); } }
        public static Image Folder_Link { get { return Get("Folder_Link", 16); } }
        public static Image Folder_NotFound { get { return Get("Folder_NotFound", 16); } }
        public static Image Folder_Remote { get { return Get("Folder_Remote", 16); } }
        public static Image Folder_Unavailable { get { return Get("Folder_Unavailable", 16); } }
        public static Image File_Link { get { return Get("File_Link", 16); } }
        public static Image File_NotFound { get { return Get("File_NotFound", 16); } }
        public static Image Asset_Large { get { return Get("Asset_Large", 32); } }
        public static Image GenericDocument { get { return Get("GenericDocument", 16); } }
        public static Image InternetFolder_Large { get { return Get("InternetFolder_Large", 32); } }
        public static Image Station_Large { get { return Get("Station_Large", 32); } }
        /// <summary>
        /// Typed Bitmap rather than Image, unlike the other properties.
        /// </summary>
        public static Bitmap EmptyStation { get { return Get("EmptyStation", 48); } }

        private static Bitmap Get(string name, int size)
        {
            // The lock makes lookup and insert one step, so concurrent first calls for a name
            // still create a single bitmap.
            lock (s_images)
            {
                Bitmap bmp;
                if (!s_images.TryGetValue(name, out bmp))
                {
                    // The size counts only when the name is first seen; a later call with the same
                    // name and another size gets the first bitmap.
                    bmp = new Bitmap(size, size);
                    s_images.Add(name, bmp);
                }
                // Every caller shares this instance, so none may dispose or draw on it.
                return bmp;
            }
        }
    }
}
