/*
 * Stores a context handle and an error-checking flag statically, so every caller shares one value.
 */
using System;

namespace OpenTK.Graphics
{
    public class GraphicsContext
    {
        public GraphicsContext()
        {
        }

        public static IntPtr CurrentContext { get; set; }
        public static bool ErrorChecking { get; set; }
    }
}
