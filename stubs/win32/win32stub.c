/*
 * win32stub.c - STAND-IN for the Windows DLLs behind JalreNex.Win32 (kernel32, winmm, user32,
 * gdi32, setupapi, advapi32) on Linux under Mono. It holds only the entry points Win32 declares.
 * Real work where Linux can do it: the performance counter from the monotonic clock, and
 * timeSetEvent as a periodic timer thread. The XOR outline drawing is a renderer's and is a
 * plain stand-in that draws nothing. The sound plays nothing but lasts its WAV file's length.
 * The serial device enumeration reports no device present.
 * Built by JalreNex.csproj with gcc and mapped by JalreNex.dll.config (dllmap, non-Windows only).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* ---- Performance counter: nanoseconds of the monotonic clock ---- */
int QueryPerformanceCounter(uint64_t *pCount)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*pCount = (uint64_t)ts.tv_sec * 1000000000ull + (uint64_t)ts.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(uint64_t *pFrequency)
{
	*pFrequency = 1000000000ull;
	return 1;
}

/* ---- Multimedia timer: one thread per timer, calling back every period ---- */
typedef void (*TIMECALLBACK)(uint32_t uTimerID, uint32_t uMsg, uint32_t dwUser, uint32_t dw1, uint32_t dw2);

#define MAX_TIMERS 16
#define TIME_PERIODIC 1

typedef struct
{
	int				bUsed;
	volatile int	bStop;
	uint32_t		uDelay;
	uint32_t		uFlags;
	TIMECALLBACK	pfn;
	uintptr_t		dwUser;
	pthread_t		thread;
} TIMERSLOT;

static TIMERSLOT		s_aTimers[MAX_TIMERS];
static pthread_mutex_t	s_mutexTimers = PTHREAD_MUTEX_INITIALIZER;

static void AddMs(struct timespec *pts, uint32_t uMs)
{
	pts->tv_sec += uMs / 1000;
	pts->tv_nsec += (long)(uMs % 1000) * 1000000L;
	if (pts->tv_nsec >= 1000000000L)
	{
		pts->tv_sec++;
		pts->tv_nsec -= 1000000000L;
	}
}

static void *TimerThread(void *pArg)
{
	TIMERSLOT *pSlot = (TIMERSLOT *)pArg;
	uint32_t uID = (uint32_t)(pSlot - s_aTimers) + 1;
	struct timespec tsNext;
	clock_gettime(CLOCK_MONOTONIC, &tsNext);
	for (;;)
	{
		AddMs(&tsNext, pSlot->uDelay);
		while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &tsNext, NULL) == EINTR)
			;
		if (pSlot->bStop)
			break;
		pSlot->pfn(uID, 0, (uint32_t)pSlot->dwUser, 0, 0);
		if (!(pSlot->uFlags & TIME_PERIODIC))
			break;
	}
	return NULL;
}

uint32_t timeSetEvent(uint32_t uDelay, uint32_t uResolution, TIMECALLBACK pfn, uintptr_t dwUser, uint32_t fuEvent)
{
	(void)uResolution;
	if (pfn == NULL || uDelay == 0)
		return 0;
	pthread_mutex_lock(&s_mutexTimers);
	for (int i = 0; i < MAX_TIMERS; i++)
	{
		if (s_aTimers[i].bUsed)
			continue;
		TIMERSLOT *pSlot = &s_aTimers[i];
		pSlot->bUsed = 1;
		pSlot->bStop = 0;
		pSlot->uDelay = uDelay;
		pSlot->uFlags = fuEvent;
		pSlot->pfn = pfn;
		pSlot->dwUser = dwUser;
		if (pthread_create(&pSlot->thread, NULL, TimerThread, pSlot) != 0)
		{
			pSlot->bUsed = 0;
			break;
		}
		pthread_mutex_unlock(&s_mutexTimers);
		return (uint32_t)i + 1;
	}
	pthread_mutex_unlock(&s_mutexTimers);
	return 0;
}

uint32_t timeKillEvent(uint32_t uTimerID)
{
	if (uTimerID == 0 || uTimerID > MAX_TIMERS)
		return 97;	/* MMSYSERR_INVALPARAM */
	pthread_mutex_lock(&s_mutexTimers);
	TIMERSLOT *pSlot = &s_aTimers[uTimerID - 1];
	if (!pSlot->bUsed)
	{
		pthread_mutex_unlock(&s_mutexTimers);
		return 97;
	}
	pSlot->bStop = 1;
	pthread_t thread = pSlot->thread;
	pthread_mutex_unlock(&s_mutexTimers);
	pthread_join(thread, NULL);
	pthread_mutex_lock(&s_mutexTimers);
	pSlot->bUsed = 0;
	pthread_mutex_unlock(&s_mutexTimers);
	return 0;
}

/* ---- XOR outline drawing: plain stand-in, nothing is drawn ---- */
void *GetCapture(void) { return (void *)1; }
void *GetDC(void *hWnd) { (void)hWnd; return (void *)1; }
int ReleaseDC(void *hWnd, void *hDC) { (void)hWnd; (void)hDC; return 1; }
void *CreatePen(int nStyle, int nWidth, uint32_t crColor) { (void)nStyle; (void)nWidth; (void)crColor; return (void *)1; }
void *SelectObject(void *hdc, void *hObj) { (void)hdc; return hObj; }
int DeleteObject(void *hObj) { (void)hObj; return 1; }
int SetROP2(void *hdc, int nMode) { (void)hdc; (void)nMode; return 13; }
int Polyline(void *hdc, const int *pPoints, int nCount) { (void)hdc; (void)pPoints; (void)nCount; return 1; }
int Arc(void *hdc, int l, int t, int r, int b, int xs, int ys, int xe, int ye)
{
	(void)hdc; (void)l; (void)t; (void)r; (void)b; (void)xs; (void)ys; (void)xe; (void)ye;
	return 1;
}

/* ---- Sound: mciSendString on waveaudio devices. Nothing is heard (there is no sound
 * device here), but a sound "plays" for its WAV file's own length, from the RIFF header's byte
 * rate and data chunk size, so a play-and-wait lasts as long as the sound would. Commands:
 * open "file" type waveaudio alias X / play X [from 0] [notify] / stop X / close X /
 * status X mode (-> "playing" or "stopped"). No notification is sent. ---- */
#define MCIERR_INVALID_DEVICE_NAME	263
#define MCIERR_UNRECOGNIZED_COMMAND	261
#define MCIERR_FILE_NOT_FOUND		275
#define MCIERR_DUPLICATE_ALIAS		289
#define MCIERR_INVALID_FILE			296
#define MCIERR_OUT_OF_MEMORY		264
#define MAX_SOUNDS 64

typedef struct
{
	int			bUsed;
	char		szAlias[64];
	uint64_t	uLengthNs;
	uint64_t	uEndNs;		/* 0: not playing */
} SOUNDSLOT;

static SOUNDSLOT		s_aSounds[MAX_SOUNDS];
static pthread_mutex_t	s_mutexSounds = PTHREAD_MUTEX_INITIALIZER;

static uint64_t NowNs(void)
{
	uint64_t u;
	QueryPerformanceCounter(&u);
	return u;
}

static uint32_t Le32(const unsigned char *p)
{
	return (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
}

/* The length of a WAV file in nanoseconds, or an MCI error (negative) */
static int64_t WavLength(const char *pszFile)
{
	FILE *pf = fopen(pszFile, "rb");
	if (pf == NULL)
		return -MCIERR_FILE_NOT_FOUND;
	unsigned char abHead[12], abChunk[8], abFmt[12];
	uint32_t uByteRate = 0;
	int64_t nResult = -MCIERR_INVALID_FILE;
	if (fread(abHead, 1, 12, pf) == 12 && memcmp(abHead, "RIFF", 4) == 0 && memcmp(abHead + 8, "WAVE", 4) == 0)
	{
		while (fread(abChunk, 1, 8, pf) == 8)
		{
			uint32_t uSize = Le32(abChunk + 4);
			if (memcmp(abChunk, "fmt ", 4) == 0 && uSize >= 12)
			{
				if (fread(abFmt, 1, 12, pf) != 12)
					break;
				uByteRate = Le32(abFmt + 8);
				uSize -= 12;
			}
			else if (memcmp(abChunk, "data", 4) == 0)
			{
				if (uByteRate != 0)
					nResult = (int64_t)((uint64_t)uSize * 1000000000ull / uByteRate);
				break;
			}
			/* chunks are padded to an even size */
			if (fseek(pf, (long)(uSize + (uSize & 1)), SEEK_CUR) != 0)
				break;
		}
	}
	fclose(pf);
	return nResult;
}

/* The next word of the command, or a "quoted" one, into pszWord; the rest after it */
static const char *NextWord(const char *p, char *pszWord, size_t nSize)
{
	size_t n = 0;
	while (*p == ' ' || *p == '\t')
		p++;
	char cEnd = ' ';
	if (*p == '"')
	{
		cEnd = '"';
		p++;
	}
	while (*p != '\0' && *p != cEnd && !(cEnd == ' ' && *p == '\t'))
	{
		if (n + 1 < nSize)
			pszWord[n++] = *p;
		p++;
	}
	if (*p == '"')
		p++;
	pszWord[n] = '\0';
	return p;
}

static SOUNDSLOT *FindSound(const char *pszAlias)
{
	for (int i = 0; i < MAX_SOUNDS; i++)
		if (s_aSounds[i].bUsed && strcasecmp(s_aSounds[i].szAlias, pszAlias) == 0)
			return &s_aSounds[i];
	return NULL;
}

static uint32_t SoundCommand(const char *pszCommand, char *pszReturn, uint32_t uReturnSize)
{
	char szVerb[32], szName[1024], szWord[64];
	const char *p = NextWord(pszCommand, szVerb, sizeof(szVerb));
	p = NextWord(p, szName, sizeof(szName));

	if (strcasecmp(szVerb, "open") == 0)
	{
		char szAlias[64] = "";
		for (;;)
		{
			p = NextWord(p, szWord, sizeof(szWord));
			if (szWord[0] == '\0')
				break;
			if (strcasecmp(szWord, "alias") == 0)
				p = NextWord(p, szAlias, sizeof(szAlias));
			else if (strcasecmp(szWord, "type") == 0)
				p = NextWord(p, szWord, sizeof(szWord));
		}
		if (FindSound(szAlias) != NULL)
			return MCIERR_DUPLICATE_ALIAS;
		int64_t nLength = WavLength(szName);
		if (nLength < 0)
			return (uint32_t)-nLength;
		for (int i = 0; i < MAX_SOUNDS; i++)
		{
			if (s_aSounds[i].bUsed)
				continue;
			s_aSounds[i].bUsed = 1;
			strcpy(s_aSounds[i].szAlias, szAlias);
			s_aSounds[i].uLengthNs = (uint64_t)nLength;
			s_aSounds[i].uEndNs = 0;
			return 0;
		}
		return MCIERR_OUT_OF_MEMORY;
	}

	SOUNDSLOT *pSound = FindSound(szName);
	if (pSound == NULL)
		return MCIERR_INVALID_DEVICE_NAME;
	if (strcasecmp(szVerb, "play") == 0)
		pSound->uEndNs = NowNs() + pSound->uLengthNs;
	else if (strcasecmp(szVerb, "stop") == 0)
		pSound->uEndNs = 0;
	else if (strcasecmp(szVerb, "close") == 0)
		pSound->bUsed = 0;
	else if (strcasecmp(szVerb, "status") == 0)
	{
		NextWord(p, szWord, sizeof(szWord));
		if (strcasecmp(szWord, "mode") != 0)
			return MCIERR_UNRECOGNIZED_COMMAND;
		if (pSound->uEndNs != 0 && NowNs() >= pSound->uEndNs)
			pSound->uEndNs = 0;
		if (pszReturn != NULL && uReturnSize > 0)
			snprintf(pszReturn, uReturnSize, "%s", pSound->uEndNs != 0 ? "playing" : "stopped");
	}
	else
		return MCIERR_UNRECOGNIZED_COMMAND;
	return 0;
}

uint32_t mciSendStringA(const char *pszCommand, char *pszReturn, uint32_t uReturnSize, void *hwndCallback)
{
	(void)hwndCallback;
	pthread_mutex_lock(&s_mutexSounds);
	uint32_t uResult = SoundCommand(pszCommand, pszReturn, uReturnSize);
	pthread_mutex_unlock(&s_mutexSounds);
	return uResult;
}

/* ---- Serial port enumeration: no device is present ---- */
void *SetupDiGetClassDevsA(void *pGuid, void *pEnumerator, void *hwndParent, int nFlags)
{
	(void)pGuid; (void)pEnumerator; (void)hwndParent; (void)nFlags;
	return (void *)1;
}
int SetupDiEnumDeviceInfo(void *hDevInfo, int nIndex, void *pData) { (void)hDevInfo; (void)nIndex; (void)pData; return 0; }
void *SetupDiOpenDevRegKey(void *hDevInfo, void *pData, int nScope, int nProfile, int nKeyType, int nSam)
{
	(void)hDevInfo; (void)pData; (void)nScope; (void)nProfile; (void)nKeyType; (void)nSam;
	return (void *)(intptr_t)-1;
}
int SetupDiGetDeviceRegistryPropertyA(void *hDevInfo, void *pData, int nProperty, int *pType, char *pBuffer, int nSize, int *pRequired)
{
	(void)hDevInfo; (void)pData; (void)nProperty; (void)pType; (void)pBuffer; (void)nSize; (void)pRequired;
	return 0;
}
int SetupDiDestroyDeviceInfoList(void *hDevInfo) { (void)hDevInfo; return 1; }
int RegQueryValueExA(void *hKey, const char *pName, int nReserved, uint32_t *pType, char *pData, int *pSize)
{
	(void)hKey; (void)pName; (void)nReserved; (void)pType; (void)pData; (void)pSize;
	return 2;	/* ERROR_FILE_NOT_FOUND */
}
int RegCloseKey(void *hKey) { (void)hKey; return 0; }

/* ---- Clipboard: plain stand-in, every call succeeds and nothing is kept ---- */
int OpenClipboard(void *hWndNewOwner) { (void)hWndNewOwner; return 1; }
int EmptyClipboard(void) { return 1; }
void *SetClipboardData(uint32_t uFormat, void *hMem) { (void)uFormat; return hMem; }
int CloseClipboard(void) { return 1; }
void *CopyEnhMetaFileA(void *hemfSrc, const char *pFile) { (void)pFile; return hemfSrc; }
int DeleteEnhMetaFile(void *hemf) { (void)hemf; return 1; }
