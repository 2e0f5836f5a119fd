/*
 * Stand-in for the native movie plugin "theorawrapper" that MobileMovieTexture.cs and
 * ChannelTexture.cs call through DllImport. It decodes real Ogg Theora with libtheora and
 * libogg. Video only: other logical streams in the file are skipped, so decideLater (the
 * audio decision) is ignored.
 *
 * Planes: GetPlane(stream, 0|1|2, dest) copies Y, Cr or Cb. The C# side pins the buffer of a
 * stride x height RGBA32 texture, stride and height being what GetYStride/GetYHeight (or
 * GetUVStride/GetUVHeight) return: the full padded plane width and height. Each plane byte
 * becomes one texel with R = G = B = A = that byte, so exactly stride * height * 4 bytes are
 * written. Rows are written in the plane's order, top row first at texel row 0; the material's
 * negative scale in MobileMovieTexture flips them for display.
 *
 * Time: GetNextFrameTime is the presentation time of the next frame (the end time of the last
 * decoded one), 0 before the first decode. At the end of the stream DecodeFrame returns false
 * and the time stops advancing, which the C# side takes as the end. With looping the stream
 * starts over instead and the times keep increasing across passes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ogg/ogg.h>
#include <theora/theoradec.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct {
	FILE *file;
	long start;
	long length; /* 0: to the end of the file */
	long consumed;
	int looping;
	ogg_sync_state oy;
	ogg_stream_state os;
	th_info ti;
	th_comment tc;
	th_setup_info *ts;
	th_dec_ctx *td;
	th_ycbcr_buffer ycbcr;
	int have_frame;
	int frames_this_pass;
	double base;      /* duration of the passes before this one */
	double next_time;
} Stream;

/* Feeds the next chunk of the file (within start..start+length) to the sync layer. */
static int read_data(Stream *s)
{
	long want = 4096;
	if (s->length > 0) {
		if (s->consumed >= s->length)
			return 0;
		if (want > s->length - s->consumed)
			want = s->length - s->consumed;
	}
	char *buf = ogg_sync_buffer(&s->oy, want);
	size_t got = fread(buf, 1, (size_t)want, s->file);
	ogg_sync_wrote(&s->oy, (long)got);
	s->consumed += (long)got;
	return got > 0;
}

static int next_page(Stream *s, ogg_page *og)
{
	while (ogg_sync_pageout(&s->oy, og) != 1) {
		if (!read_data(s))
			return 0;
	}
	return 1;
}

/* Next packet of the Theora stream; pages of other streams are skipped. */
static int next_packet(Stream *s, ogg_packet *op, int peek)
{
	ogg_page og;
	for (;;) {
		int r = peek ? ogg_stream_packetpeek(&s->os, op) : ogg_stream_packetout(&s->os, op);
		if (r > 0)
			return 1;
		if (r < 0) {
			ogg_stream_packetout(&s->os, op); /* skip a gap in the data */
			continue;
		}
		do {
			if (!next_page(s, &og))
				return 0;
		} while (ogg_page_serialno(&og) != s->os.serialno);
		ogg_stream_pagein(&s->os, &og);
	}
}

static void free_decoder(Stream *s)
{
	if (s->td) th_decode_free(s->td);
	if (s->ts) th_setup_free(s->ts);
	s->td = NULL;
	s->ts = NULL;
	th_info_clear(&s->ti);
	th_comment_clear(&s->tc);
	ogg_stream_clear(&s->os);
	ogg_sync_clear(&s->oy);
}

/* Reads the headers from the start of the stream and makes the decoder; 0 on failure. */
static int open_headers(Stream *s)
{
	ogg_page og;
	ogg_packet op;
	int found = 0;

	if (fseek(s->file, s->start, SEEK_SET) != 0)
		return 0;
	s->consumed = 0;
	ogg_sync_init(&s->oy);
	ogg_stream_init(&s->os, 0);
	th_info_init(&s->ti);
	th_comment_init(&s->tc);

	while (!found) {
		if (!next_page(s, &og) || !ogg_page_bos(&og))
			return 0;
		ogg_stream_state test;
		ogg_stream_init(&test, ogg_page_serialno(&og));
		ogg_stream_pagein(&test, &og);
		if (ogg_stream_packetout(&test, &op) == 1 && th_decode_headerin(&s->ti, &s->tc, &s->ts, &op) > 0) {
			ogg_stream_clear(&s->os);
			s->os = test;
			found = 1;
		} else {
			ogg_stream_clear(&test);
		}
	}
	for (;;) {
		if (!next_packet(s, &op, 1))
			return 0;
		int r = th_decode_headerin(&s->ti, &s->tc, &s->ts, &op);
		if (r == 0)
			break; /* first video packet: left for DecodeFrame */
		if (r < 0)
			return 0;
		ogg_stream_packetout(&s->os, &op);
	}
	s->td = th_decode_alloc(&s->ti, s->ts);
	s->frames_this_pass = 0;
	return s->td != NULL;
}

EXPORT void CloseStream(Stream *s)
{
	if (!s)
		return;
	free_decoder(s);
	if (s->file)
		fclose(s->file);
	free(s);
}

EXPORT Stream *OpenStream(const char *path, int pos, int length, int looping, int decideLater)
{
	(void)decideLater;
	Stream *s = calloc(1, sizeof(Stream));
	if (!s)
		return NULL;
	s->file = fopen(path, "rb");
	s->start = pos;
	s->length = length;
	s->looping = looping;
	if (!s->file || !open_headers(s)) {
		CloseStream(s);
		return NULL;
	}
	return s;
}

EXPORT int GetPicWidth(Stream *s) { return s ? (int)s->ti.pic_width : 0; }
EXPORT int GetPicHeight(Stream *s) { return s ? (int)s->ti.pic_height : 0; }
EXPORT int GetPicX(Stream *s) { return s ? (int)s->ti.pic_x : 0; }
EXPORT int GetPicY(Stream *s) { return s ? (int)s->ti.pic_y : 0; }

EXPORT int GetYStride(Stream *s) { return s ? (int)s->ti.frame_width : 0; }
EXPORT int GetYHeight(Stream *s) { return s ? (int)s->ti.frame_height : 0; }

EXPORT int GetUVStride(Stream *s)
{
	if (!s)
		return 0;
	return s->ti.pixel_fmt == TH_PF_444 ? (int)s->ti.frame_width : (int)s->ti.frame_width >> 1;
}

EXPORT int GetUVHeight(Stream *s)
{
	if (!s)
		return 0;
	return s->ti.pixel_fmt == TH_PF_420 ? (int)s->ti.frame_height >> 1 : (int)s->ti.frame_height;
}

EXPORT float GetAspectRatio(Stream *s)
{
	if (!s || s->ti.pic_height == 0)
		return 1;
	double ratio = (double)s->ti.pic_width / s->ti.pic_height;
	if (s->ti.aspect_numerator && s->ti.aspect_denominator)
		ratio = ratio * s->ti.aspect_numerator / s->ti.aspect_denominator;
	return (float)ratio;
}

/* Decodes the next frame; false at the end of a stream that does not loop. */
EXPORT int DecodeFrame(Stream *s)
{
	ogg_packet op;
	if (!s || !s->td)
		return 0;
	for (;;) {
		if (next_packet(s, &op, 0)) {
			ogg_int64_t granpos = -1;
			int r = th_decode_packetin(s->td, &op, &granpos);
			if (r != 0 && r != TH_DUPFRAME)
				continue;
			th_decode_ycbcr_out(s->td, s->ycbcr);
			s->have_frame = 1;
			s->frames_this_pass++;
			if (granpos >= 0)
				s->next_time = s->base + th_granule_time(s->td, granpos);
			return 1;
		}
		if (!s->looping || s->frames_this_pass == 0)
			return 0;
		s->base = s->next_time;
		free_decoder(s);
		s->have_frame = 0;
		if (!open_headers(s))
			return 0;
	}
}

/* Declared by the C# side but never called: there is no texture to upload to here. */
EXPORT int DecodeAndUpload(Stream *s, int quality, int width, int height)
{
	(void)quality;
	(void)width;
	(void)height;
	return DecodeFrame(s);
}

EXPORT void GetPlane(Stream *s, int whichPlane, unsigned char *dest)
{
	static const int planes[3] = { 0, 2, 1 }; /* Y, Cr, Cb; libtheora orders them Y, Cb, Cr */
	if (!s || !s->have_frame || !dest || whichPlane < 0 || whichPlane > 2)
		return;
	th_img_plane *p = &s->ycbcr[planes[whichPlane]];
	for (int y = 0; y < p->height; y++) {
		const unsigned char *row = p->data + (ptrdiff_t)y * p->stride;
		unsigned char *out = dest + (size_t)y * p->width * 4;
		for (int x = 0; x < p->width; x++) {
			memset(out + x * 4, row[x], 4);
		}
	}
}

EXPORT double GetNextFrameTime(Stream *s)
{
	return s ? s->next_time : 0;
}

/* Declared by the C# side but never called (ChannelTexture.SetResize is empty). */
EXPORT void ReAllocTexture(int bufferSize, int width, int height)
{
	(void)bufferSize;
	(void)width;
	(void)height;
}
