/*
 * Stand-in for the two calls of Windows' user32 that NativeBroadcastHandler declares, for Mono on
 * Linux, where there is no user32. The build compiles it with gcc beside the exe as libuser32.so,
 * where Mono looks first.
 */
#include <stdint.h>

/* The same name gives the same id in every process, in the range of registered messages. */
int RegisterWindowMessage(const char *message)
{
	uint32_t hash = 2166136261u;

	while (*message)
		hash = (hash ^ (unsigned char)*message++) * 16777619u;

	return 0xC000 + (int)(hash % 0x4000);
}

/* There is no window system to deliver to here; the message counts as posted. */
int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
	return 1;
}
