/*
 * Stand-in for the Coredll serial calls of Windows CE that SerialPort makes, and for the
 * LF reader at the far end of the line, with one Hitag S tag in its field. It is not the
 * reader's firmware: it keeps the framing and the command set that the library's comments
 * give, and computes each reply from the command it gets. Built into libCoredll.so.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <sys/time.h>

typedef int BOOL;
#define INVALID_HANDLE ((void *)(intptr_t)-1)

/* the layouts of Win32SDK.DCB and Win32SDK.COMMTIMEOUTS */
typedef struct { int32_t DCBlength, BaudRate, PackedValues; int16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits, XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	int16_t wReserved1; } DCB;
typedef struct { uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;

#define START_BYTE 0x1A
#define END_BYTE 0x17
#define ESCAPE_BYTE 0x1B
#define MAX_REPLY_PARAMS 244 /* 252 bytes a packet, address and header included */

/* the reader's error codes */
#define ERR_INS 0x0001   /* unknown command */
#define ERR_PARAM 0x0002 /* parameters or range */
#define ERR_PWD 0x0003   /* wrong password */
#define ERR_TAG 0x0004   /* no active tag, or a page it refuses */

/* the port */
static int g_bOpen;
static DCB g_dcb;
static COMMTIMEOUTS g_timeouts;
static uint8_t g_rx[16 * 2 * 256];
static int g_nRxHead, g_nRxTail;
static uint8_t g_frame[300];
static int g_nFrame, g_bInFrame, g_bEscaped;

/* the reader */
static const uint8_t g_address[4] = { 0x10, 0x20, 0x30, 0x40 };
static const uint8_t g_state[4] = { 0x04, 0x03, 0x02, 0x01 };
static const uint8_t g_number[4] = { 0x78, 0x56, 0x34, 0x12 };
static const uint8_t g_version[2] = { 0x01, 0x02 };
static const uint8_t g_type[2] = { 0x4C, 0x46 };
static uint8_t g_memory[3072];
static uint8_t g_io[4];
static int64_t g_nClockOffset; /* ms that SETTIME put between the reader's clock and the host's */
static uint8_t g_lfConfig[3];  /* slot, card type, gain */
static uint8_t g_cmd[16 * 252];
static int g_nCmd;

/* the Hitag S tag: page 0 UID, page 1 configuration, pages 4 to 7 data */
static uint8_t g_tag[8][4] = { { 0x11, 0x22, 0x33, 0x44 }, { 0xAA, 0x00, 0x00, 0x00 } };
static int g_bTagActive;

static int64_t host_ms(void)
{
	struct timeval tv;
	gettimeofday(&tv, NULL);
	return (int64_t)tv.tv_sec * 1000 + tv.tv_usec / 1000;
}

static uint32_t le32(const uint8_t *p)
{
	return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

static void put_byte(uint8_t b, int bEscape)
{
	if (g_nRxTail + 2 > (int)sizeof g_rx)
		return;
	if (bEscape && (b == START_BYTE || b == END_BYTE || b == ESCAPE_BYTE)) {
		g_rx[g_nRxTail++] = ESCAPE_BYTE;
		b |= 0x80;
	}
	g_rx[g_nRxTail++] = b;
}

/* Queues the reply: error code, data length and data, cut into frames 16 - n to 0x0F */
static void reply(uint8_t cla, uint8_t ins, int err, const uint8_t *data, int len)
{
	uint8_t blob[4 + sizeof g_memory];
	int n, i, k, nFrames;
	blob[0] = err; blob[1] = err >> 8; blob[2] = len; blob[3] = len >> 8;
	memcpy(blob + 4, data, len);
	nFrames = (len + 4 + MAX_REPLY_PARAMS - 1) / MAX_REPLY_PARAMS;
	for (k = 0; k < nFrames; k++) {
		n = len + 4 - k * MAX_REPLY_PARAMS;
		if (n > MAX_REPLY_PARAMS)
			n = MAX_REPLY_PARAMS;
		put_byte(START_BYTE, 0);
		for (i = 0; i < 4; i++)
			put_byte(g_address[i], 1);
		put_byte(cla, 1); put_byte(ins, 1); put_byte(16 - nFrames + k, 1); put_byte(n, 1);
		for (i = 0; i < n; i++)
			put_byte(blob[k * MAX_REPLY_PARAMS + i], 1);
		put_byte(END_BYTE, 0);
	}
}

/* Hitag S instructions: [slot, tag type, instruction, page or block, data] */
static int run_tag(const uint8_t *p, int n, uint8_t *out, int *pLen)
{
	int nPage, nCount;
	if (n < 3 || p[1] != 0xE1)
		return ERR_PARAM;
	if (p[2] == 0x00) {         /* ACTIVE: UID and page 1 */
		g_bTagActive = 1;
		memcpy(out, g_tag, 8);
		*pLen = 8;
		return 0;
	}
	if (!g_bTagActive)
		return ERR_TAG;
	if (p[2] == 0x04) {         /* DEACTIVE */
		g_bTagActive = 0;
		return 0;
	}
	if (n < 4)
		return ERR_PARAM;
	switch (p[2]) {
	case 0x02: case 0x03: nPage = p[3]; nCount = 1; break;     /* READPAGE, WRITEPAGE */
	case 0x05: case 0x06: nPage = p[3] * 4; nCount = 4; break; /* READBLOCK, WRITEBLOCK */
	default: return ERR_INS;
	}
	if (nPage + nCount > 8)
		return ERR_PARAM;
	if (p[2] == 0x02 || p[2] == 0x05) {
		memcpy(out, g_tag[nPage], nCount * 4);
		*pLen = nCount * 4;
		return 0;
	}
	if (n < 4 + nCount * 4)
		return ERR_PARAM;
	if (nPage == 0)
		return ERR_TAG;
	memcpy(g_tag[nPage], p + 4, nCount * 4);
	return 0;
}

/* Runs the joined command and answers it */
static void run(uint8_t cla, uint8_t ins, const uint8_t *p, int n)
{
	uint8_t out[sizeof g_memory];
	int len = 0, err = 0, i;
	uint32_t nStart, nSize;
	int64_t ms;
	time_t t;
	struct tm tm;

	if (cla == 0x00 && ins == 0x00 && n >= 1) {                 /* GETATTR */
		static const uint8_t *const attrs[] = { g_state, g_number, g_address, g_version, g_type };
		static const int sizes[] = { 4, 4, 4, 2, 2 };
		if (p[0] < 5) {
			len = sizes[p[0]];
			memcpy(out, attrs[p[0]], len);
		} else
			err = ERR_PARAM;
	} else if (cla == 0x00 && ins == 0x02 && n >= 16) {         /* DEVICERESET */
		if (memcmp(p, "FOFIA305", 8) == 0) {
			memset(g_memory, 0, sizeof g_memory);
			memcpy(g_memory, p + 8, 8);
		} else
			err = ERR_PWD;
	} else if (cla == 0x00 && ins == 0x03 && n >= 10) {         /* BEEP */
		fprintf(stderr, "reader beep: frequency %d Hz, count %d, on %d0 ms, off %d0 ms\n",
			p[2] | p[3] << 8, p[4] | p[5] << 8, p[6] | p[7] << 8, p[8] | p[9] << 8);
	} else if (cla == 0x00 && (ins == 0x04 || ins == 0x05) && n >= 8) { /* DEVICEREAD, DEVICEWRITE */
		nStart = le32(p);
		nSize = le32(p + 4);
		if (nStart > sizeof g_memory || nSize > sizeof g_memory - nStart
				|| (ins == 0x05 && (uint32_t)n - 8 < nSize))
			err = ERR_PARAM;
		else if (ins == 0x04) {
			memcpy(out, g_memory + nStart, nSize);
			len = nSize;
		} else
			memcpy(g_memory + nStart, p + 8, nSize);
	} else if (cla == 0x00 && ins == 0x06) {                    /* IOREAD */
		memcpy(out, g_io, 4);
		len = 4;
	} else if (cla == 0x00 && ins == 0x07 && n >= 8) {          /* IOWRITE */
		for (i = 0; i < 4; i++)
			if (p[i] != 0)
				g_io[i] = p[4 + i];
	} else if (cla == 0x00 && ins == 0x08) {                    /* GETTIME */
		ms = host_ms() + g_nClockOffset;
		t = (time_t)(ms / 1000);
		gmtime_r(&t, &tm);
		out[0] = tm.tm_year % 100; out[1] = tm.tm_mon + 1; out[2] = tm.tm_mday;
		out[3] = tm.tm_hour; out[4] = tm.tm_min; out[5] = tm.tm_sec;
		out[6] = (ms % 1000) & 0xFF; out[7] = (ms % 1000) >> 8;
		len = 8;
	} else if (cla == 0x00 && ins == 0x09 && n >= 8) {          /* SETTIME */
		memset(&tm, 0, sizeof tm);
		tm.tm_year = 100 + p[0]; tm.tm_mon = p[1] - 1; tm.tm_mday = p[2];
		tm.tm_hour = p[3]; tm.tm_min = p[4]; tm.tm_sec = p[5];
		g_nClockOffset = (int64_t)timegm(&tm) * 1000 + (p[6] | p[7] << 8) - host_ms();
	} else if (cla == 0x11 && ins == 0x00 && n >= 4) {          /* LF CONFIG */
		g_lfConfig[0] = p[0]; g_lfConfig[1] = p[1]; g_lfConfig[2] = p[3];
	} else if (cla == 0x11 && ins == 0x01) {                    /* LF RESET */
	} else if (cla == 0x11 && ins == 0x04) {                    /* the tag */
		err = run_tag(p, n, out, &len);
	} else
		err = ERR_INS;
	if (err != 0)
		len = 0;
	reply(cla, ins, err, out, len);
}

/* A frame without its start and end bytes: address, Cla, Ins, frame byte, count, parameters */
static void on_frame(const uint8_t *f, int n)
{
	static const uint8_t broadcast[4] = { 0xFF, 0xFF, 0xFF, 0xFF };
	if (n < 8 || f[7] != n - 8
			|| (memcmp(f, g_address, 4) != 0 && memcmp(f, broadcast, 4) != 0))
		return;
	if (g_nCmd + f[7] > (int)sizeof g_cmd) {
		g_nCmd = 0;
		return;
	}
	memcpy(g_cmd + g_nCmd, f + 8, f[7]);
	g_nCmd += f[7];
	if (f[6] == 0x0F) {
		run(f[4], f[5], g_cmd, g_nCmd);
		g_nCmd = 0;
	}
}

void *CreateFile(const char *strName, uint32_t nAccess, uint32_t nShareMode, void *lpSecurity,
	uint32_t nCreationFlags, uint32_t nAttributes, void *lpTemplate)
{
	/* the last Win32 error, which the runtime reads back from errno: ERROR_FILE_NOT_FOUND for
	 * a port with no reader, ERROR_ACCESS_DENIED for a port open elsewhere */
	if (strcmp(strName, "\\\\.\\COM1") != 0) {
		errno = 2;
		return INVALID_HANDLE;
	}
	if (g_bOpen) {
		errno = 5;
		return INVALID_HANDLE;
	}
	g_bOpen = 1;
	g_nRxHead = g_nRxTail = g_nFrame = g_bInFrame = g_nCmd = 0;
	return &g_bOpen;
}

BOOL CloseHandle(void *h)
{
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	g_bOpen = 0;
	return 1;
}

BOOL ReadFile(void *h, uint8_t *lpBuffer, uint32_t nToRead, uint32_t *pRead, void *lpOverlapped)
{
	uint32_t n = 0;
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	while (n < nToRead && g_nRxHead < g_nRxTail)
		lpBuffer[n++] = g_rx[g_nRxHead++];
	if (g_nRxHead == g_nRxTail)
		g_nRxHead = g_nRxTail = 0;
	*pRead = n;
	return 1;
}

BOOL WriteFile(void *h, const uint8_t *lpBuffer, uint32_t nToWrite, uint32_t *pWritten, void *lpOverlapped)
{
	uint32_t i;
	uint8_t b;
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	for (i = 0; i < nToWrite; i++) {
		b = lpBuffer[i];
		if (b == START_BYTE) {
			g_bInFrame = 1;
			g_nFrame = g_bEscaped = 0;
		} else if (!g_bInFrame) {
		} else if (b == END_BYTE) {
			g_bInFrame = 0;
			on_frame(g_frame, g_nFrame);
		} else if (b == ESCAPE_BYTE) {
			g_bEscaped = 1;
		} else if (g_nFrame < (int)sizeof g_frame) {
			g_frame[g_nFrame++] = g_bEscaped ? b & 0x7F : b;
			g_bEscaped = 0;
		}
	}
	*pWritten = nToWrite;
	return 1;
}

BOOL FlushFileBuffers(void *h) { return h == &g_bOpen && g_bOpen; }
BOOL SetupComm(void *h, uint32_t nIn, uint32_t nOut) { return h == &g_bOpen && g_bOpen; }

BOOL PurgeComm(void *h, uint32_t nFlags)
{
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	g_nRxHead = g_nRxTail = 0;
	return 1;
}

BOOL GetCommState(void *h, DCB *p)
{
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	*p = g_dcb;
	return 1;
}

BOOL SetCommState(void *h, const DCB *p)
{
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	g_dcb = *p;
	return 1;
}

BOOL SetCommTimeouts(void *h, const COMMTIMEOUTS *p)
{
	if (h != &g_bOpen || !g_bOpen)
		return 0;
	g_timeouts = *p;
	return 1;
}
