/* Stand-in for Windows' user32 on Linux (Mono): the two entry points the rF2 reader declares. */

/* A worker thread has no window messages: the queue is always empty. */
int PeekMessage(void *message, void *window, unsigned int filterMin, unsigned int filterMax, unsigned int remove)
{
    return 0;
}

/* No key is down. */
short GetAsyncKeyState(int key)
{
    return 0;
}
