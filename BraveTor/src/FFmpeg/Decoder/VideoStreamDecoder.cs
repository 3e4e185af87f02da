/*
 * Wraps an FFmpeg demuxer and decoder for the best video stream of a URL and returns decoded
 * frames one call at a time. The constructor opens everything and fills CodecName, FrameSize and
 * PixelFormat; any failing setup call throws through ThrowExceptionIfError. TryDecodeNextFrame
 * reuses one packet and one frame owned by the instance. Dispose frees those together with the
 * codec and format contexts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using FFmpeg.AutoGen;

namespace BraveTor.FFmpeg.Decoder
{
    internal sealed unsafe class VideoStreamDecoder : IDisposable
    {
        private AVFormatContext* formatContext;
        private int streamIndex;
        private AVCodecContext* codecContext;
        private AVPacket* packet;
        private AVFrame* frame;

        public string CodecName { get; set; }
        public Size FrameSize { get; set; }
        public AVPixelFormat PixelFormat { get; set; }

        public VideoStreamDecoder(string url)
        {
            // Opens the stream, picks its best video stream and opens a decoder for it.
            AVFormatContext* pFormatContext = ffmpeg.avformat_alloc_context();
            ffmpeg.avformat_open_input(&pFormatContext, url, null, null).ThrowExceptionIfError();
            formatContext = pFormatContext;
            ffmpeg.avformat_find_stream_info(formatContext, null).ThrowExceptionIfError();

            AVCodec* codec = null;
            streamIndex = ffmpeg.av_find_best_stream(formatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0).ThrowExceptionIfError();
            codecContext = ffmpeg.avcodec_alloc_context3(codec);
            ffmpeg.avcodec_parameters_to_context(codecContext, formatContext->streams[streamIndex]->codecpar).ThrowExceptionIfError();
            ffmpeg.avcodec_open2(codecContext, codec, null).ThrowExceptionIfError();

            CodecName = ffmpeg.avcodec_get_name(codec->id);
            FrameSize = new Size(codecContext->width, codecContext->height);
            PixelFormat = codecContext->pix_fmt;

            packet = ffmpeg.av_packet_alloc();
            frame = ffmpeg.av_frame_alloc();
        }

        public IReadOnlyDictionary<string, string> GetContextInfoDictionary()
        {
            var dictionary = new Dictionary<string, string>();

            if (formatContext == null || formatContext->metadata == null)
                return dictionary;

            AVDictionaryEntry* entry = null;
            // An empty key with AV_DICT_IGNORE_SUFFIX matches every entry, and passing the
            // previous entry continues after it. The loop therefore visits all metadata, and a
            // repeated key keeps its last value.
            while ((entry = ffmpeg.av_dict_get(formatContext->metadata, "", entry, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
            {
                var key = Marshal.PtrToStringAnsi((IntPtr)entry->key);
                var value = Marshal.PtrToStringAnsi((IntPtr)entry->value);
                dictionary[key] = value;
            }

            return dictionary;
        }

        public bool TryDecodeNextFrame(out AVFrame decodedFrame)
        {
            decodedFrame = default;

            // Releases the buffers of the frame returned by the previous call, so a returned frame
            // stays valid only until the next call.
            ffmpeg.av_frame_unref(frame);

            int ret;
            while (true)
            {
                ret = ffmpeg.av_read_frame(formatContext, packet);

                // End of input and EAGAIN return false at once; other read errors sleep 5 ms
                // first, so a caller retrying in a loop does not spin.
                if (ret == ffmpeg.AVERROR_EOF || ret == ffmpeg.AVERROR(ffmpeg.EAGAIN))
                {
                    // Try Again
                    return false;
                }
                if(ret<0)
                {
                    System.Threading.Thread.Sleep(5);
                    return false;
                }
                // Packets from other streams are unreferenced and skipped until one for the chosen
                // video stream arrives.
                if (packet->stream_index == streamIndex)
                    break;

                ffmpeg.av_packet_unref(packet);
            }

            // One packet is sent and one receive is tried per call. While the decoder needs more
            // input it reports EAGAIN, so several calls may return false before a frame appears.
            ret = ffmpeg.avcodec_send_packet(codecContext, packet);
            ffmpeg.av_packet_unref(packet);

            if (ret < 0)
                return false;

            ret = ffmpeg.avcodec_receive_frame(codecContext, frame);

            if (ret == ffmpeg.AVERROR(ffmpeg.EAGAIN))
            {
                // Try Again
                return false;
            }

            if (ret < 0)
                return false;

            // Copies the AVFrame struct; its data pointers still point into the instance's frame
            // buffers.
            decodedFrame = *frame;
            return true;
        }

        public void Dispose()
        {
            // Each free function takes a pointer to a pointer and nulls only the local copy. The
            // field is then cleared, so a second Dispose skips every block.
            if (frame != null)
            {
                var f = frame;
                ffmpeg.av_frame_free(&f);
                frame = null;
            }

            if (packet != null)
            {
                var p = packet;
                ffmpeg.av_packet_free(&p);
                packet = null;
            }

            if (codecContext != null)
            {
                var c = codecContext;
                ffmpeg.avcodec_free_context(&c);
                codecContext = null;
            }

            if (formatContext != null)
            {
                var f = formatContext;
                ffmpeg.avformat_close_input(&f);
                formatContext = null;
            }
        }
    }
}
