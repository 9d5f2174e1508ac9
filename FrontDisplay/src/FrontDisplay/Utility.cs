/*
 * Shared helpers: color scaling for theme tints, extension methods that run a delegate on a
 * control's dispatcher thread, a native extended-window-style setter, and image and bitmap
 * loading. LoadImage keeps a local copy under the per-user application folder and can fill it from
 * the web. MapPath resolves relative folder names against the directory of the running assembly.
 * All members are static and keep no state of their own.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FrontDisplay
{
    public static class Utility
    {
        public static Color Darker(this Color color)
        {
            // Each channel is divided by 5 with integer division and alpha is kept, so 200 becomes
            // 40 and 4 becomes 0.
            var darkColor = color;
            darkColor.R /= 5;
            darkColor.G /= 5;
            darkColor.B /= 5;
            return darkColor;
        }

        public static Color Lighter(this Color color)
        {
            // Each channel is multiplied by 1.5, capped at 255 and truncated to a byte: 100 gives
            // 150, 180 gives 255, and 0 stays 0, so black never lightens. Alpha is kept.
            var lightColor = color;
            lightColor.R = (byte)Math.Min(lightColor.R * 1.5, 255);
            lightColor.G = (byte)Math.Min(lightColor.G * 1.5, 255);
            lightColor.B = (byte)Math.Min(lightColor.B * 1.5, 255);
            return lightColor;
        }

        public static void InvokedCall(this DispatcherObject control, Action action)
        {
            // Dispatcher.Invoke runs the delegate synchronously on the control's thread and blocks
            // the caller until it finishes. On that thread the delegate is called directly
            // instead.
            if (control.Dispatcher.Thread != Thread.CurrentThread)
            {
                control.Dispatcher.Invoke(action);
                return;
            }
            action();
        }

        public static void InvokedCall<T>(this DispatcherObject control, Action<T> action, T parameter)
        {
            if (control.Dispatcher.Thread != Thread.CurrentThread)
            {
                control.Dispatcher.Invoke(action, parameter);
                return;
            }
            action(parameter);
        }

        public static void InvokedCall<T1, T2>(this DispatcherObject control, Action<T1, T2> action, T1 parameter1, T2 parameter2)
        {
            if (control.Dispatcher.Thread != Thread.CurrentThread)
            {
                control.Dispatcher.Invoke(action, parameter1, parameter2);
                return;
            }
            action(parameter1, parameter2);
        }

        public static void InvokedCall<T>(this DispatcherObject control, EventHandler<T> action, object sender, T eventArgs) where T : EventArgs
        {
            if (control.Dispatcher.Thread != Thread.CurrentThread)
            {
                control.Dispatcher.Invoke(action, sender, eventArgs);
                return;
            }
            action(sender, eventArgs);
        }

        public static void AddExWindowStyle(this Window window, int exStyle)
        {
            var interopHelper = new WindowInteropHelper(window);
            // GWL_EXSTYLE
            int style = NativeMethods.WinApi.GetWindowLong(interopHelper.Handle, -20);
            // OR-ing into the current value keeps every extended style already set, so this helper
            // can add bits but never clears them.
            style |= exStyle;
            NativeMethods.WinApi.SetWindowLong(interopHelper.Handle, -20, style);
        }

        public static Image LoadImage(string imageName, string imagePath, string webImagePath, bool isDownload)
        {
            var image = new Image();
            // Folder names are resolved under the per-user application folder; e.g. "icons"
            // becomes the local application-data path, then FrontDisplay/icons/.
            imagePath = Global.ApplicationDataFolder + imagePath + Path.AltDirectorySeparatorChar;
            // A null, empty or whitespace name skips all loading and returns an Image with no
            // Source.
            if (imageName != null && imageName.Trim().Length > 0)
                try
                {
                    image.Source = new BitmapImage(new Uri(imagePath + imageName));
                }
                catch
                {
                    // When building the bitmap from the local file fails and isDownload is set,
                    // webImagePath + imageName is fetched into the folder, which is created if
                    // needed, and that copy is loaded. A failure there is logged and the image
                    // stays without a Source. Without isDownload the first failure is ignored.
                    if (isDownload)
                        try
                        {
                            using (var client = new WebClient())
                            {
                                string url = webImagePath + imageName;

                                if (!Directory.Exists(imagePath))
                                {
                                    Directory.CreateDirectory(imagePath);
                                }
                                client.DownloadFile(url, imagePath + imageName);
                            }
                            image.Source = new BitmapImage(new Uri(imagePath + imageName));
                        }
                        catch (Exception ex)
                        {
                            Def.Log.Logger.Error(ex);
                        }
                }

            return image;
        }

        public static string MapPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            path = path.NormalizePath();
            // A non-empty path whose second character is not ':' counts as relative and is placed
            // under the folder of the executing assembly; e.g. a normalized assembly path of
            // C:/App/FrontDisplay.exe with "skins" gives C:/App/skins/.
            if (path.Length > 0 && (path.Length < 2 || path[1] != ':'))
            {
                string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath.NormalizePath();
                return assemblyPath.Substring(0, assemblyPath.LastIndexOf(Path.AltDirectorySeparatorChar))
                    + Path.AltDirectorySeparatorChar + path + Path.AltDirectorySeparatorChar;
            }
            // Drive-qualified paths are returned as given, with a trailing '/' added only when it
            // is missing.
            if (path[path.Length - 1] != Path.AltDirectorySeparatorChar)
            {
                return path + Path.AltDirectorySeparatorChar;
            }
            return path;
        }

        public static BitmapSource LoadBitmap(System.Drawing.Bitmap source)
        {
            // the GDI bitmap is copied into the bitmap source and then deleted
            var hBitmap = source.GetHbitmap();
            // The finally block deletes the handle from GetHbitmap even when conversion throws.
            // Int32Rect.Empty copies the whole bitmap.
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                NativeMethods.WinApi.DeleteObject(hBitmap);
            }
        }
    }
}
