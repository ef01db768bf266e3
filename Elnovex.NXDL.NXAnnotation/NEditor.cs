/*
 * Shows a composite raster image and its annotations on a WPF canvas, and handles zooming,
 * resizing and capture to file. Pixels come from the composite's GetDIBits, read under
 * LockCompositeChange. MakeBitmap and MakeBitmapImage turn them into an image source, which is
 * placed on imgCtrlImage or imgCtrlTemp. The BCC path is a chain of queues: worker loops turn draw
 * tasks into NImageData and then into NImageBitmap, and event handlers dequeue the bitmaps and
 * show them on the UI thread through Dispatcher.Invoke. Each image control carries a
 * scale-then-translate TransformGroup: the mouse wheel scales it for an instant preview, and a
 * fresh render resets it to identity.
 */
namespace Elnovex.NXDL.NXAnnotation
{
    using Elnovex.NXDL.NRS;
    using Elnovex.NXDL.NXAnnotation.NAnnotation;
    using Elnovex.NXDL.NXAnnotation.NIO;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class NEditor : UserControl
    {
        /// <summary>
        /// Takes one finished bitmap from _queueImgBitmap and shows it. The bitmap is shown only
        /// when the whole pipeline is idle: if more bitmaps, tasks or data are still queued, or a
        /// GetDIBits call is running, the dequeued bitmap is dropped and a later call handles the
        /// newer result. So a burst of redraws displays only its last frame.
        /// </summary>
        private void tickThread(object sender, EventArgs e)
        {
            NImageBitmap imgBitmap = null;
            try
            {
                if (_queueImgBitmap.TryDequeue(out imgBitmap))
                {
                    // A null entry carries nothing to show, and the method ends here without
                    // raising DrawEnd.
                    if (imgBitmap == null) return;
                    if (_queueImgBitmap.Count > 0 ||
                        _queueTask.Count > 0 ||
                        _queueImgData.Count > 0 || _isStartGetDIBits) return;
                    // The image source is built on the calling thread, so only the control updates
                    // are marshalled to the UI thread.
                    var bi = MakeBitmapImage(imgBitmap.BitmapImg);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                var scale = GetScaleTransform(imgCtrlImage);
                                var trans = GetTranslateTransform(imgCtrlImage);
                                // The new bitmap is rendered for the current view, so any scale or
                                // offset left by the wheel preview must be cleared, or the image
                                // would be scaled twice.
                                scale.ScaleX = 1.0;
                                scale.ScaleY = 1.0;
                                trans.X = 0.0;
                                trans.Y = 0.0;
                                imgCtrlImage.Width = imgBitmap.Width;
                                imgCtrlImage.Height = imgBitmap.Height;
                                imgCtrlImage.Source = bi;

                                // The tile origin is the world upper-left corner; WorldToScreen
                                // overwrites both values in place with canvas pixel coordinates.
                                double tileULX = imgBitmap.Ulx, tileULY = imgBitmap.Uly;
                                CanvasArgs.WorldToScreen(ref tileULX, ref tileULY);
                                Canvas.SetLeft(imgCtrlImage, tileULX);
                                Canvas.SetTop(imgCtrlImage, tileULY);

                                // debug
                                Console.WriteLine("tickThread data size({0}, {1}), LeftTop({2}, {3}), Count = {4} ," +
                                    "Screen LeftTop({5}, {6}), taskID={7}", 
                                    imgBitmap.Width, imgBitmap.Height, imgBitmap.Ulx, imgBitmap.Uly, _queueImgBitmap.Count,
                                    tileULX, tileULY, imgBitmap.ID);
                            }));

                    // Raised after Invoke returns, so listeners run once the new source and
                    // position are set.
                    SendEventDrawEnd();
                }
            }
            catch (Exception ex)
            {
                // Any exception is printed and swallowed, so a failed frame leaves the previous
                // image in place.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Renders a canvas file synchronously on the calling thread. Under LockCompositeChange it
        /// stores the input, rebuilds the composite, applies the display settings, fits the view
        /// and reads the pixels. Bitmap creation and control updates happen after the lock is
        /// released. Each non-null array is read at indices 0 to 2, so it must hold at least three
        /// entries.
        /// </summary>
        public void DisplayImageWithoutThread(
                NCanvasFile canvasFile,
                eCompStretchCoverage coverage = default(eCompStretchCoverage),
                eCompCutType[] cutType = null, eCompStretchType[] stretchType = null,
                double[] cutMin = null, double[] cutMax = null, byte[] intensity000 = null,
                byte[] intensity255 = null, int brightness = 0, int contrast = 0, int red = 0,
                int green = 0, int blue = 0)
        {
            int w = 0;
            int h = 0;
            double screenULX = 0, screenULY = 0;
            byte[] data = null;

            // ClearCanvas runs before the null check, so a null canvasFile still leaves an empty
            // canvas.
            ClearCanvas();
            lock (LockCompositeChange)
            {

                if (canvasFile == null) return;
                CanvasInputFile = canvasFile;
                if (canvasFile.ImgFile != null)
                {
                    ImageFilePath = canvasFile.ImgFile.FilePath;
                    // A clone of the image's spatial reference is stored for coordinate
                    // conversion; it is replaced later by the vector SR only when there is no
                    // image file.
                    CanvasArgs.SR = canvasFile.ImgFile.SR.Clone();
                }
                // Called while this method already holds LockCompositeChange, so the band settings
                // below act on the rebuilt composite.
                SetXDMCompositeNoLock();


                // Bands 0, 1 and 2 are configured one by one; a null array leaves that setting as
                // the composite already has it.
                for (int i = 0; i < 3; i++)
                {
                    _composite.SetStretchCoverage(coverage, i);
                    if (cutType != null)
                    {
                        _composite.SetCutType(cutType[i], i);
                        // Explicit cut limits are applied only when the band's cut type equals the
                        // enum's default value and both limit arrays are given; for any other cut
                        // type, cutMin and cutMax are ignored.
                        if (cutType[i] == default(eCompCutType))
                        {
                            if (cutMin != null && cutMax != null)
                            {
                                _composite.SetCutMin(cutMin[i], i);
                                _composite.SetCutMax(cutMax[i], i);
                            }
                        }
                    }
                    if (stretchType != null)
                        _composite.SetStretchType(stretchType[i], i);
                    if (intensity000 != null)
                    {
                        _composite.SetIntensity000(intensity000[i], i);
                    }
                    if (intensity255 != null)
                    {
                        _composite.SetIntensity255(intensity255[i], i);
                    }
                }

                _composite.SetBrightness(brightness);
                _composite.SetContrast(contrast);
                _composite.SetColorBalance(red, green, blue);

                // The view is fitted first, so the pixels and screen origin returned next match
                // the fitted view.
                ZoomFitArea();

                int widthBytes = 0;
                // The screen origin and pixel size come back through the ref arguments; widthBytes
                // is not used afterwards.
                data = GetCompositeDIBits(ref widthBytes, ref screenULX, ref screenULY, ref w, ref h);
            }
            // From here on the code runs outside the lock. When no bitmap or image source results,
            // the method returns without drawing vectors or raising DrawEnd.
            var imgBitmap = MakeBitmap(data, w, h);
            if (imgBitmap == null) return;
            var bi = MakeBitmapImage(imgBitmap);
            if (bi == null) return;
            imgCtrlImage.Width = w;
            imgCtrlImage.Height = h;
            imgCtrlImage.Source = bi;
            Canvas.SetLeft(imgCtrlImage, screenULX);
            Canvas.SetTop(imgCtrlImage, screenULY);

            // Resets any wheel preview transform so the new pixels appear at 1:1 at the position
            // set above.
            var scale = GetScaleTransform(imgCtrlImage);
            var trans = GetTranslateTransform(imgCtrlImage);
            scale.ScaleX = 1.0;
            scale.ScaleY = 1.0;
            trans.X = 0.0;
            trans.Y = 0.0;

            // Only the first vector layer becomes the edit layer. Its SR is used only when no
            // image file supplied one.
            if (CanvasInputFile.VecFile != null && CanvasInputFile.VecFile.Count > 0)
            {
                var layer = CanvasInputFile.VecFile[0];
                SetEditLayer(layer);

                if (canvasFile.ImgFile == null)
                    CanvasArgs.SR = CanvasInputFile.VecFile.Sr.Clone();

                UpdateVector();
            }
            // Forces a layout pass so DrawEnd listeners see the controls already sized and placed.
            UpdateLayout();

            SendEventDrawEnd();
        }

        /// <summary>
        /// Renders the composite for the current view into imgCtrlTemp rather than imgCtrlImage.
        /// The transforms are reset so the image shows unscaled at the returned screen origin. It
        /// returns without any change when there is no composite or no image file, or when no
        /// bitmap can be made.
        /// </summary>
        private void DrawBackgroundImageOnZoomFit()
        {
            int w = 0;
            int h = 0;
            double screenULX = 0, screenULY = 0;
            byte[] data = null;
            lock (LockCompositeChange)
            {
                if (Composite == null) return;

                if (CanvasInputFile == null || CanvasInputFile.ImgFile == null) return;

                int widthBytes = 0;
                data = GetCompositeDIBits(ref widthBytes, ref screenULX, ref screenULY, ref w, ref h);
            }
            var imgBitmap = MakeBitmap(data, w, h);
            if (imgBitmap == null) return;
            var bi = MakeBitmapImage(imgBitmap);
            if (bi == null) return;

            var scale = GetScaleTransform(imgCtrlTemp);
            var trans = GetTranslateTransform(imgCtrlTemp);
            scale.ScaleX = 1.0;
            scale.ScaleY = 1.0;
            trans.X = 0.0;
            trans.Y = 0.0;

            imgCtrlTemp.Width = w;
            imgCtrlTemp.Height = h;
            imgCtrlTemp.Source = bi;

            Canvas.SetLeft(imgCtrlTemp, screenULX);
            Canvas.SetTop(imgCtrlTemp, screenULY);
        }

        /// <summary>
        /// First stage of the BCC chain. It loops forever, polling every 20 ms, so it has to run on
        /// its own thread. A task is rendered only if no newer task is queued behind it; otherwise
        /// it is dropped, so only the latest request in a burst costs a GetDIBits call.
        /// </summary>
        private void GetCompDIBitsBCC()
        {
            while (true)
            {

                Thread.Sleep(20);

                NDrawTask lstTask = null;
                _queueTaskBCC.TryDequeue(out lstTask);
                if (lstTask != null)
                {
                    if (_queueTaskBCC.Count <= 0)
                    {
                        // Marks a fetch in progress so thickThreadBCC does not treat the chain as
                        // idle; it is cleared on both the failure path and the success path.
                        _isStartGetDIBitsBCC = true;
                        double left = 0, top = 0;
                        double minx = 0, maxy = 0, maxx = 0, miny = 0;
                        double width = 0, height = 0;

                        int bytesPerLine = 0;
                        byte[] data = null;
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                // Control geometry is read on the UI thread because WPF controls
                                // cannot be read from this worker thread.
                                left = Canvas.GetLeft(imgCtrlImage);
                                top = Canvas.GetTop(imgCtrlImage);
                                minx = left;
                                maxy = top;
                                maxx = minx + imgCtrlImage.Width;
                                miny = maxy + imgCtrlImage.Height;
                                // Screen y grows downward, so the bottom-left screen corner maps
                                // to world (minx, miny) and the top-right to (maxx, maxy). For
                                // example, a control at (100, 50) of size 400x300 converts the
                                // screen points (100, 350) and (500, 50).
                                CanvasArgs.ScreenToWorld(ref minx, ref miny);
                                CanvasArgs.ScreenToWorld(ref maxx, ref maxy);
                                width = imgCtrlImage.Width;
                                height = imgCtrlImage.Height;
                            }));

                        lock (LockCompositeChange)
                        {
                            if (_composite != null)
                            {
                                // Renders that world window into a width by height pixel buffer
                                // and reports the row stride in bytesPerLine.
                                data = _composite.GetDIBits(minx, miny, maxx, maxy,
                                        (int)width, (int)height, ref bytesPerLine, BackgroundColor);
                            }
                        }
                        // No composite or no pixels: the flag is cleared and the loop waits for
                        // the next task.
                        if (data == null)
                        {
                            _isStartGetDIBitsBCC = false;
                            continue;
                        }

                        var data2 = new NImageData();
                        data2.Data = data;
                        data2.Width = (int)width;
                        data2.Height = (int)height;
                        // The world upper-left corner is (minx, maxy); it travels with the pixels
                        // so the display stage can place them.
                        data2.Ulx = minx;
                        data2.Uly = maxy;
                        data2.WidthBytes = bytesPerLine;
                        data2.ID = lstTask.ID;
                        _queueImgDataBCC.Enqueue(data2);
                        Console.WriteLine("GetCompDIBitsBCC taskID={0}", lstTask.ID);
                        _isStartGetDIBitsBCC = false;
                    }
                }

            }//End while(true)
        }

        /// <summary>
        /// Second stage of the BCC chain. It is also an endless 20 ms polling loop for a dedicated
        /// thread. It converts raw pixel data into a bitmap, but only for the newest item: anything
        /// dequeued while more data waits is discarded.
        /// </summary>
        private void GenerateBitmapBCC()
        {
            while (true)
            {

                Thread.Sleep(20);

                NImageData data = null;
                if (_queueImgDataBCC.TryDequeue(out data))
                {
                    if (data != null)
                    {
                        if (_queueImgDataBCC.Count <= 0)
                        {
                            // Images narrower or shorter than 10 pixels are skipped; for example,
                            // 8x600 is dropped while 10x10 passes.
                            if (data.Width < 10 || data.Height < 10)
                            {
                                continue;
                            }
                            var bmp = MakeBitmap(data.Data, data.Width, data.Height);
                            if (bmp != null)
                            {
                                var data2 = new NImageBitmap();
                                data2.BitmapImg = bmp;
                                data2.Width = data.Width;
                                data2.Height = data.Height;
                                data2.Ulx = data.Ulx;
                                data2.Uly = data.Uly;
                                data2.ID = data.ID;
                                _queueImgBitmapBCC.Enqueue(data2);
                                Console.WriteLine("GenerateBitmapBCC taskID={0}", data.ID);
                            }
                        }
                    }
                }
            }//end while(true)
        }

        /// <summary>
        /// Final stage of the BCC chain. Unlike tickThread, it only swaps imgCtrlImage's source and
        /// keeps the control's size, position and transforms. It drops a bitmap only when three or
        /// more newer ones are still waiting.
        /// </summary>
        private void thickThreadBCC(object sender, EventArgs e)
        {
            try
            {
                NImageBitmap imgBitmap = null;
                if (_queueImgBitmapBCC.TryDequeue(out imgBitmap))
                {
                    if (imgBitmap == null) return;
                    // With 0 to 2 bitmaps remaining, this one is still shown; with 3 or more it is
                    // discarded.
                    if (_queueImgBitmapBCC.Count > 2) return;
                    var bi = MakeBitmapImage(imgBitmap.BitmapImg);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                imgCtrlImage.Source = bi;
                            }));
                    Console.WriteLine("thickThreadBCC taskID={0}", imgBitmap.ID);

                    // Checked after showing. Only when all three queues are empty and no fetch is
                    // running is the full-extent view redrawn into imgCtrlTemp.
                    if (_queueImgBitmapBCC.Count == 0 &&
                        _queueImgDataBCC.Count == 0 &&
                        _queueTaskBCC.Count == 0 && !_isStartGetDIBitsBCC)
                    {
                        DrawImageBCC(false);
                        Console.WriteLine("Draw BCC Back");
                    }
                    SendEventDrawEnd();
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Synchronous render, either into imgCtrlImage for the window it currently covers (true)
        /// or into imgCtrlTemp for a window derived from band 0's bound rectangle (false). The
        /// control properties are read directly, so this must run on the thread that owns the
        /// controls. The lock is held for the whole composite read.
        /// </summary>
        private void DrawImageBCC(bool isDrawImageCtrl = true)
        {
            double left, top, minx, maxy, maxx, miny;
            left = top = minx = maxy = maxx = miny = 0.0d;
            double width = 0, height = 0;

            int widthBytes = 0;
            byte[] data = null;
            lock (LockCompositeChange)
            {
                if (_composite != null && CanvasInputFile != null && CanvasInputFile.ImgFile != null)
                {
                    // Uses the same screen-to-world corner mapping as GetCompDIBitsBCC.
                    if (isDrawImageCtrl)
                    {
                        left = Canvas.GetLeft(imgCtrlImage);
                        top = Canvas.GetTop(imgCtrlImage);
                        minx = left;
                        maxy = top;
                        maxx = minx + imgCtrlImage.Width;
                        miny = maxy + imgCtrlImage.Height;
                        CanvasArgs.ScreenToWorld(ref minx, ref miny);
                        CanvasArgs.ScreenToWorld(ref maxx, ref maxy);
                        width = imgCtrlImage.Width;
                        height = imgCtrlImage.Height;
                    }
                    else
                    {
                        double screenLeft = 0;
                        double screenTop = 0;
                        double screenRight = 0;
                        double screenBottom = 0;
                        CanvasInputFile.ImgFile.GetBandAt(0).GetBoundRect(ref screenLeft, ref screenTop, ref screenRight, ref screenBottom);
                        // sf is the larger of the two span-per-pixel ratios, so the derived window
                        // covers the measured spans in both directions at a uniform scale. For
                        // example, spans of 2000 and 1000 on a 400x400 control give sf1 = 5, sf2 =
                        // 2.5 and sf = 5, a 2000x2000 window around the centre.
                        double sf1 = Math.Abs(screenTop - screenLeft) / imgCtrlTemp.Width;
                        double sf2 = Math.Abs(screenBottom - screenRight) / imgCtrlTemp.Height;
                        double sf = sf1;
                        if (sf < sf2) sf = sf2;
                        double centerX = (screenLeft + screenTop) / 2.0;
                        double centerY = (screenRight + screenBottom) / 2.0;
                        minx = centerX - imgCtrlTemp.Width / 2.0 * sf;
                        maxx = centerX + imgCtrlTemp.Width / 2.0 * sf;
                        miny = centerY - imgCtrlTemp.Height / 2.0 * sf;
                        maxy = centerY + imgCtrlTemp.Height / 2.0 * sf;
                        width = imgCtrlTemp.Width;
                        height = imgCtrlTemp.Height;
                    }
                    data = _composite.GetDIBits(minx, miny, maxx, maxy,
                            (int)width, (int)height, ref widthBytes, BackgroundColor);
                }
            }
            // When the composite or the image file is missing, data stays null and the size stays
            // 0, and the method returns as soon as no bitmap or source results.
            var imgBitmap = MakeBitmap(data, (int)width, (int)height);
            if (imgBitmap == null) return;
            var bi = MakeBitmapImage(imgBitmap);
            if (bi == null) return;

            if (isDrawImageCtrl)
                imgCtrlImage.Source = bi;
            else
                imgCtrlTemp.Source = bi;

        }
        /// <summary>
        /// Gives the element a scale transform followed by a translate transform, with the origin
        /// at its top-left corner. In that order a local point p lands at p * scale + translate,
        /// which is the formula the wheel handler relies on.
        /// </summary>
        private void Initialize(UIElement element)
        {
            if (element != null)
            {
                TransformGroup transGroup = new TransformGroup();
                ScaleTransform scaleT = new ScaleTransform();
                transGroup.Children.Add(scaleT);
                TranslateTransform tranT = new TranslateTransform();
                transGroup.Children.Add(tranT);
                element.RenderTransform = transGroup;
                element.RenderTransformOrigin = new Point(0f, 0f);
            }
        }

        /// <summary>
        /// Returns the live transform object inside the group, so callers change the element's
        /// rendering directly. An element without Initialize's TransformGroup makes the cast throw.
        /// </summary>
        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is TranslateTransform);
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is ScaleTransform);
        }

        /// <summary>
        /// Captures the on-screen image area. The canvas extent in world units is tested against
        /// the image file's bound rectangle, and the method returns false early when that test
        /// fails. The bounds are then converted back to screen pixels, clamped to the canvas and
        /// passed to the explicit-rectangle overload. CanvasInputFile.ImgFile must be non-null.
        /// </summary>
        public bool CaptureImage(string strFilePath, bool isImageOnly = false)
        {
            double uLX = 0, uLY = CanvasHeight, lRX = CanvasWidth, lRY = 0;
            CanvasArgs.ScreenToWorld(ref uLX, ref uLY);
            CanvasArgs.ScreenToWorld(ref lRX, ref lRY);
            double imgULX = 0, imgULY = 0, imgLRX = 0, imgLRY = 0;
            CanvasInputFile.ImgFile.GetBoundRect(ref imgULX, ref imgULY, ref imgLRX, ref imgLRY);
            if (uLX > imgULY || uLY > imgLRY || lRX < imgULX || lRY < imgLRX) return false;

            double left = imgULX, right = imgULY, bottom = imgLRX, top = imgLRY;
            var tempLeft = left; var tempRight = right;
            var tempTop = top; var tempBottom = bottom;
            CanvasArgs.WorldToScreen(ref tempLeft, ref tempTop);
            CanvasArgs.WorldToScreen(ref tempRight, ref tempBottom);
            int x = (int)tempLeft;
            int y = (int)tempRight;
            int w = (int)tempTop;
            int h = (int)tempBottom;

            //左上右下
            x = x > 0 ? x : 0;
            // Clamps the rectangle into the canvas. For example, x = -20 and y = 900 on an
            // 800-wide canvas become 0 and 800, so the width passed on is 800.
            y = y < CanvasWidth ? y : (int)CanvasWidth;
            w = w > 0 ? w : 0;
            h = h < CanvasHeight ? h : (int)CanvasHeight;

            int width = y - x, height = h - w;
            return CaptureImage(strFilePath, x, w, width, height, isImageOnly);

        }
        /// <summary>
        /// Renders either imgCtrlImage alone or the whole canvasBack into a canvas-sized bitmap,
        /// crops the requested rectangle and writes it with the encoder chosen by file extension.
        /// It returns false for an empty path, a non-positive size or an extension other than .jpg,
        /// .bmp or .png.
        /// </summary>
        public bool CaptureImage(string strFilePath, int left, int top, int width, int height, bool isImageOnly = false)
        {
            if (string.IsNullOrEmpty(strFilePath)) return false;
            if (width <= 0 || height <= 0) return false;
            // A negative origin shrinks the size by the overhang: left = -30 with width = 200
            // becomes left = 0, width = 170. The far edge is then cut to the canvas.
            if (left < 0)
            {
                width = left + width;
                left = 0;
            }
            if (top < 0)
            {
                height = top + height;
                top = 0;
            }
            if (left + width > CanvasWidth) width = (int)CanvasWidth - left;
            if (top + height > CanvasHeight) height = (int)CanvasHeight - top;

            // The screen DPI is read through reflection from non-public static SystemParameters
            // properties. The same values are used for rendering and for the saved bitmap.
            PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty(
            "DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty(
            "Dpi", BindingFlags.NonPublic | BindingFlags.Static);
            int dpiX = (int)dpiXProperty.GetValue(null, null);
            int dpiY = (int)dpiProperty.GetValue(null, null);

            RenderTargetBitmap rtb = new RenderTargetBitmap((int)CanvasWidth, (int)CanvasHeight,
                       dpiX, dpiY, PixelFormats.Default);
            if (isImageOnly) rtb.Render(imgCtrlImage);
            else rtb.Render(canvasBack);

            // The buffer holds 4 bytes per pixel, matching the Pbgra32 format given to
            // BitmapSource.Create. For a 32-bit format, stride works out to width * 4; for
            // example, width 170 gives (5440 + 7) / 8 = 680.
            byte[] pixels = new byte[width * height * 4];
            int stride = (width * rtb.Format.BitsPerPixel + 7) / 8;
            rtb.CopyPixels(new Int32Rect(left, top, width, height), pixels, stride, 0);

            //pixelHeight代表要压缩的像素行数，strid表示每行数组占用的列数；srcRect表示要压缩的起始x坐标，起始位置，压缩的宽度
            BitmapSource bitmapSource = BitmapSource.Create(width,
                   height, dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32, null, pixels, stride);
            if (bitmapSource == null) return false;

            BitmapEncoder pngBitmapEncoder = null;

            // The extension is upper-cased so the match ignores case; ".Png" selects the PNG
            // encoder.
            var extStr = Path.GetExtension(strFilePath);
            extStr = extStr.ToUpper();
            switch (extStr)
            {
                case ".JPG":
                    pngBitmapEncoder = new JpegBitmapEncoder();
                    break;
                case ".BMP":
                    pngBitmapEncoder = new BmpBitmapEncoder();
                    break;
                case ".PNG":
                    pngBitmapEncoder = new PngBitmapEncoder();
                    break;
                default:
                    break;

            }
            if (pngBitmapEncoder == null) return false;

            // FileMode.Create overwrites an existing file at the path.
            FileStream fileStream = new FileStream(strFilePath, FileMode.Create, FileAccess.Write);
            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            pngBitmapEncoder.Save(fileStream);
            fileStream.Close();
            return true;
        }

        /// <summary>
        /// Builds parallel lists in which brush i paints the screen rectangle rect i. A group
        /// contributes its bitmap, text and line children in order, and nested groups are walked
        /// recursively and flattened into the same lists. Objects of any other type add nothing.
        /// </summary>
        private (List<VisualBrush> BrushList, List<Rect> RectList) CreateChildBrush(NAnnotation.NanObj obj)
        {
            List<VisualBrush> brushList = new List<VisualBrush>();
            List<Rect> rectList = new List<Rect>();
            if (obj is NanGroup)
            {
                NanGroup group = obj as NanGroup;
                for (int j = 0; j < group.GetNumOfObjs(); j++)
                {
                    NAnnotation.NanObj figure = group.GetObjAt(j);

                    // The world upper-left corner is (MinX, MaxY) because screen y points down;
                    // Abs makes width and height positive whatever the transform's orientation.
                    Point leftPt = WorldToScreen(new XVertex3d(figure.MinX, figure.MaxY, 0));
                    Point rightPt = WorldToScreen(new XVertex3d(figure.MaxX, figure.MinY, 0));
                    double width = Math.Abs(rightPt.X - leftPt.X);
                    double height = Math.Abs(rightPt.Y - leftPt.Y);
                    Rect rect = new Rect(leftPt.X, leftPt.Y, width, height);
                    VisualBrush brush;

                    if (figure is NanBitmap)
                    {
                        NanBitmap bmp = figure as NanBitmap;
                        brush = new VisualBrush(bmp.ImageCtrl);
                        brushList.Add(brush);
                        rectList.Add(rect);

                    }
                    else if (figure is NanFigureText)
                    {
                        NanFigureText text = figure as NanFigureText;
                        brush = new VisualBrush(text.RtbTextBox);

                        brushList.Add(brush);
                        rectList.Add(rect);

                    }
                    else if (figure is NanLine)
                    {
                        NanLine line = figure as NanLine;
                        XVertex3d startVex = line.GetStartVertex();
                        XVertex3d endVex = line.GetEndVertex();
                        // The line's box is rebuilt from its two endpoints, taking the smaller and
                        // larger of each coordinate.
                        double minX = startVex.x > endVex.x ? endVex.x : startVex.x;
                        double minY = startVex.y > endVex.y ? endVex.y : startVex.y;

                        double maxX = startVex.x > endVex.x ? startVex.x : endVex.x;
                        double maxY = startVex.y > endVex.y ? startVex.y : endVex.y;


                        // A horizontal or vertical line has zero span on one axis, so it is
                        // widened there to give its brush a non-empty rectangle.
                        WidenToStroke(ref minX, ref maxX, ref minY, ref maxY, line.ShapeObj.StrokeThickness);

                        leftPt = WorldToScreen(new XVertex3d(minX, maxY, 0));
                        rightPt = WorldToScreen(new XVertex3d(maxX, minY, 0));
                        width = Math.Abs(rightPt.X - leftPt.X);
                        height = Math.Abs(rightPt.Y - leftPt.Y);
                        rect = new Rect(leftPt.X, leftPt.Y, width, height);


                        brush = new VisualBrush(line.ShapeObj);
                        brushList.Add(brush);
                        rectList.Add(rect);
                    }

                    else if (figure is NanGroup)
                    {
                        // The recursion returns the nested group's lists, which are appended after
                        // the brushes already gathered.
                        var childBrush = CreateChildBrush(figure as NanGroup);
                        var childBrushes = childBrush.BrushList;
                        var childRects = childBrush.RectList;
                        brushList.AddRange(childBrushes);
                        rectList.AddRange(childRects);
                    }
                }

            }
            else
            {
                // A single non-group object follows the same per-type rules as a group member.
                Point leftPt = WorldToScreen(new XVertex3d(obj.MinX, obj.MaxY, 0));
                Point rightPt = WorldToScreen(new XVertex3d(obj.MaxX, obj.MinY, 0));
                double width = Math.Abs(rightPt.X - leftPt.X);
                double height = Math.Abs(rightPt.Y - leftPt.Y);
                Rect rect = new Rect(leftPt.X, leftPt.Y, width, height);
                VisualBrush brush;
                if (obj is NanBitmap)
                {
                    NanBitmap bmp = obj as NanBitmap;
                    brush = new VisualBrush(bmp.ImageCtrl);
                    brushList.Add(brush);
                    rectList.Add(rect);

                }
                else if (obj is NanFigureText)
                {
                    NanFigureText text = obj as NanFigureText;
                    brush = new VisualBrush(text.RtbTextBox);

                    brushList.Add(brush);
                    rectList.Add(rect);

                }
                else if (obj is NanLine)
                {
                    NanLine line = obj as NanLine;
                    XVertex3d startVex = line.GetStartVertex();
                    XVertex3d endVex = line.GetEndVertex();
                    double minX = startVex.x > endVex.x ? endVex.x : startVex.x;
                    double minY = startVex.y > endVex.y ? endVex.y : startVex.y;

                    double maxX = startVex.x > endVex.x ? startVex.x : endVex.x;
                    double maxY = startVex.y > endVex.y ? startVex.y : endVex.y;

                    WidenToStroke(ref minX, ref maxX, ref minY, ref maxY, line.ShapeObj.StrokeThickness);

                    leftPt = WorldToScreen(new XVertex3d(minX, maxY, 0));
                    rightPt = WorldToScreen(new XVertex3d(maxX, minY, 0));
                    width = Math.Abs(rightPt.X - leftPt.X);
                    height = Math.Abs(rightPt.Y - leftPt.Y);
                    rect = new Rect(leftPt.X, leftPt.Y, width, height);


                    brush = new VisualBrush(line.ShapeObj);
                    brushList.Add(brush);
                    rectList.Add(rect);
                }
            }
            return (brushList, rectList);
        }

        /// <summary>
        /// Checks each axis on its own: when the span is smaller than thickness, both ends move out
        /// by thickness, so the span grows by 2 * thickness. For example, minX = maxX = 10 with
        /// thickness 2 becomes 8 to 12, while a span of 5 stays unchanged.
        /// </summary>
        private static void WidenToStroke(ref double minX, ref double maxX, ref double minY, ref double maxY, double thickness)
        {
            if (Math.Abs(maxX - minX) < thickness)
            {
                minX -= thickness;
                maxX += thickness;
            }
            if (Math.Abs(maxY - minY) < thickness)
            {
                minY -= thickness;
                maxY += thickness;
            }
        }

        /// <summary>
        /// Resizes the canvas and keeps the raster previews centred by shifting both image controls
        /// by half the size change. For example, going from 800 to 1000 wide moves them 100 pixels
        /// right. The image is re-rendered only when an image file is loaded.
        /// </summary>
        public void Resize(double width, double height)
        {
            double oldWidth = CanvasWidth;
            double oldHeight = CanvasHeight;

            SetCanvasSize(width, height);
            RefreshVector(false);

            var diffWidth = (width - oldWidth) / 2;
            var diffHeight = (height - oldHeight) / 2;

            var trans1 = GetTranslateTransform(imgCtrlImage);
            trans1.X += diffWidth;
            trans1.Y += diffHeight;
            var trans2 = GetTranslateTransform(imgCtrlTemp);
            trans2.X += diffWidth;
            trans2.Y += diffHeight;


            DrawCanvasBackground(canvasBack, BackgroundColor);
            if (CanvasInputFile != null && CanvasInputFile.ImgFile != null)
            {
                RefreshImage();
            }

        }

        #region Events
        private void canvasCtrl_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Wheel events are ignored unless the canvas control has keyboard focus.
            if (!canvasCtrl.IsFocused) return;

            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            // World point under the cursor, taken before zooming so it can be pinned back under
            // the cursor afterwards.
            double wpx = _currentPt.X, wpy = _currentPt.Y;
            CanvasArgs.ScreenToWorld(ref wpx, ref wpy);

            double centerX = 0, centerY = 0, screenPerWorldX = 0, screenPerWorldY = 0;
            CanvasArgs.GetWorldToCenter(ref centerX, ref centerY);
            CanvasArgs.GetWorldPerScreen(ref screenPerWorldX, ref screenPerWorldY);
            var width = CanvasWidth;
            var height = CanvasHeight;
            // World extent of the view before the zoom, from the centre plus half the canvas size
            // times the per-pixel factors.
            var tempWorldLeft = centerX - width / 2 * screenPerWorldX;
            var tempWorldTop = centerY - height / 2 * screenPerWorldY;
            var tempWorldRight = tempWorldLeft + width * screenPerWorldX;
            var tempWorldBottom = tempWorldTop + height * screenPerWorldY;

            // Only a full notch of ±120 or more zooms; smaller deltas skip the zoom but still
            // reach the pan check and the preview scaling below.
            if (e.Delta >= 120) // 放大
                ZoomIn(0.2);
            else if (e.Delta <= -120) //缩小
                ZoomOut(0.2);
            if (tempWorldLeft <= wpx && tempWorldRight >= wpx && tempWorldTop <= wpy && tempWorldBottom >= wpy)
            {
                double tempwpx = wpx, tempwpy = wpy;
                CanvasArgs.WorldToScreen(ref tempwpx, ref tempwpy);
                // After the zoom, the pinned world point sits at a new screen spot, and the
                // difference is panned away. For example, a cursor at (300, 200) with the point
                // now at (340, 230) pans by (-40, -30).
                double diffDeltaX = _currentPt.X - tempwpx;
                double diffDeltaY = _currentPt.Y - tempwpy;
                PanScreen(diffDeltaX, diffDeltaY);

            }
            // An item still being drawn is redrawn so it follows the new view.
            if (CreateNewItem != null)
                CanvasDrawing.DrawChild(CreateNewItem);

            var scale1 = GetScaleTransform(imgCtrlImage);
            var trans1 = GetTranslateTransform(imgCtrlImage);
            Point retPoint1 = e.GetPosition(imgCtrlImage);

            // The cursor's position in the parent frame is local * scale + translate. After
            // scaling, translate is solved so the same local point keeps that position. For
            // example, local x = 100, scale 1 and translate 0 give 100; with a factor of 1.2 the
            // scale becomes 1.2 and translate becomes -20, still 100.
            double absoluteX1 = retPoint1.X * scale1.ScaleX + trans1.X;
            double absoluteY1 = retPoint1.Y * scale1.ScaleY + trans1.Y;

            scale1.ScaleX = scale1.ScaleX * _backImgSF;
            scale1.ScaleY = scale1.ScaleY * _backImgSF;
            trans1.X = absoluteX1 - retPoint1.X * scale1.ScaleX;
            trans1.Y = absoluteY1 - retPoint1.Y * scale1.ScaleY;

            // imgCtrlTemp gets the same zoom about the cursor, computed from its own local
            // coordinates and transforms.
            var scale2 = GetScaleTransform(imgCtrlTemp);
            var trans2 = GetTranslateTransform(imgCtrlTemp);

            Point retPoint2 = e.GetPosition(imgCtrlTemp);

            double absoluteX2 = retPoint2.X * scale2.ScaleX + trans2.X;
            double absoluteY2 = retPoint2.Y * scale2.ScaleY + trans2.Y;

            scale2.ScaleX = scale2.ScaleX * _backImgSF;
            scale2.ScaleY = scale2.ScaleY * _backImgSF;
            trans2.X = absoluteX2 - retPoint2.X * scale2.ScaleX;
            trans2.Y = absoluteY2 - retPoint2.Y * scale2.ScaleY;

            // Refreshes after both previews are transformed, so the stretched images stay visible
            // until new pixels replace them.
            RefreshScreen();
        }
        #endregion
    }
}
