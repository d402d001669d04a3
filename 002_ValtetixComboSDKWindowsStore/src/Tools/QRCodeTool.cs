/*
 * Shares the encode state between the worker task and the main thread, all guarded by gate.
 * EncodeQRCode resets the state and starts the worker. The worker publishes the matrix and clears
 * the encoding flag. GetQRimage then builds the texture once and caches it. Callers poll
 * isEncodeing and then GetQRimage, which returns null while encoding is running or after a failed
 * encode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using _Core;
using QRCoder;
using UnityEngine;

namespace Valtetix.ComboSDK.Windows.Store.Tools
{
    /// <summary>
    /// Encodes the module matrix on a worker thread; the texture is built on the main thread the
    /// first time GetQRimage is called after the encoding has finished.
    /// </summary>
    public class QRCodeTool
    {
        private readonly object gate = new object();
        private bool encoding;
        /// <summary>
        /// Null while encoding, and also after an encode that threw.
        /// </summary>
        private List<BitArray> modules;
        private Vector2Int size;
        private Texture2D image;

        public bool isEncodeing()
        {
            lock (gate) return encoding;
        }

        public void EncodeQRCode(string content, Vector2Int size)
        {
            lock (gate)
            {
                // Reset under the lock before the worker starts, so a GetQRimage call in between
                // returns null rather than an older image.
                encoding = true;
                modules = null;
                image = null;
                this.size = size;
            }
            Task.Run(() =>
            {
                List<BitArray> matrix = null;
                try
                {
                    using (QRCodeData data = QRCodeGenerator.GenerateQrCode(content, QRCodeGenerator.ECCLevel.M))
                    {
                        matrix = data.ModuleMatrix;
                    }
                }
                catch (Exception e)
                {
                    // On failure the matrix stays null, so GetQRimage keeps returning null until
                    // the next encode.
                    Log.E(e);
                }
                lock (gate)
                {
                    modules = matrix;
                    encoding = false;
                }
            });
        }

        public Texture GetQRimage()
        {
            lock (gate)
            {
                if (image == null && !encoding && modules != null)
                {
                    image = new Texture2D(size.x, size.y);
                    Color[] pixels = new Color[size.x * size.y];
                    // The module matrix is square, so count serves for both rows and columns.
                    int count = modules.Count;
                    for (int y = 0; y < size.y; y++)
                    {
                        // Texture rows start at the bottom, matrix rows at the top.
                        BitArray row = modules[(size.y - 1 - y) * count / size.y];
                        for (int x = 0; x < size.x; x++)
                        {
                            // Same scaling across: with 25 modules and a width of 200, x = 8 reads
                            // column 8*25/200 = 1.
                            pixels[y * size.x + x] = row[x * count / size.x] ? Color.black : Color.white;
                        }
                    }
                    image.SetPixels(pixels);
                    // Apply uploads the pixels, which is why the build happens here on the calling
                    // (main) thread and not in the worker.
                    image.Apply();
                }
                // Later calls return the cached texture without rebuilding it.
                return image;
            }
        }
    }
}
