/*
 * Scales and reformats FFmpeg frames with swscale into one destination buffer. The constructor
 * sets up the scaler context and allocates the buffer, then fills the plane pointers and line
 * sizes that every Convert call reuses. Convert writes the whole source frame into that buffer and
 * wraps it in a new AVFrame. Dispose releases the unmanaged buffer and context.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using FFmpeg.AutoGen;

namespace BraveTor.FFmpeg.Decoder
{
    /// <summary>
    /// Converts decoded frames to another size and pixel format with swscale. The returned frame
    /// points into this converter's own buffer, which the next Convert call overwrites.
    /// </summary>
    internal sealed unsafe class VideoFrameConverter : IDisposable
    {
        private readonly Size destinationSize;
        private readonly IntPtr convertedFrameBufferPtr;
        private readonly byte_ptrArray4 dstData;
        private readonly int_array4 dstLinesize;
        private SwsContext* convertContext;

        public VideoFrameConverter(Size sourceSize, AVPixelFormat sourcePixelFormat,
            Size destinationSize, AVPixelFormat destinationPixelFormat)
        {
            this.destinationSize = destinationSize;

            // The source size and format are fixed here, so every frame passed to Convert must
            // match them.
            convertContext = ffmpeg.sws_getContext(
                (int)sourceSize.Width, (int)sourceSize.Height, sourcePixelFormat,
                (int)destinationSize.Width, (int)destinationSize.Height, destinationPixelFormat,
                ffmpeg.SWS_FAST_BILINEAR, null, null, null);
            if (convertContext == null)
                throw new ApplicationException("Could not initialize the conversion context.");

            // Alignment 1 keeps each row exactly width * bytes-per-pixel long.
            int convertedFrameBufferSize = ffmpeg.av_image_get_buffer_size(destinationPixelFormat,
                (int)destinationSize.Width, (int)destinationSize.Height, 1);
            // Allocated once and owned by this converter until Dispose.
            convertedFrameBufferPtr = Marshal.AllocHGlobal(convertedFrameBufferSize);

            byte_ptrArray4 data = new byte_ptrArray4();
            int_array4 linesize = new int_array4();
            // Splits the buffer into planes. For a packed 24-bit format at 640x480 this gives one
            // plane with a line size of 1920 and a buffer of 921600 bytes.
            ffmpeg.av_image_fill_arrays(ref data, ref linesize, (byte*)convertedFrameBufferPtr,
                destinationPixelFormat, (int)destinationSize.Width, (int)destinationSize.Height, 1);
            dstData = data;
            dstLinesize = linesize;
        }

        public AVFrame Convert(AVFrame sourceFrame)
        {
            // Starting at row 0 and covering the frame's full height converts the whole image in
            // one call.
            ffmpeg.sws_scale(convertContext, sourceFrame.data, sourceFrame.linesize, 0, sourceFrame.height,
                dstData, dstLinesize);

            // AVFrame holds eight plane entries; the four from the destination arrays are copied
            // in, and the rest stay empty.
            byte_ptrArray8 data = new byte_ptrArray8();
            data.UpdateFrom(dstData);
            int_array8 linesize = new int_array8();
            linesize.UpdateFrom(dstLinesize);

            // Only data, linesize, width and height are set, so the result carries no pixel format
            // or timing of its own.
            return new AVFrame
            {
                data = data,
                linesize = linesize,
                width = (int)destinationSize.Width,
                height = (int)destinationSize.Height
            };
        }

        public void Dispose()
        {
            if (convertedFrameBufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(convertedFrameBufferPtr);
            }
            if (convertContext != null)
            {
                ffmpeg.sws_freeContext(convertContext);
                convertContext = null;
            }
        }
    }
}
