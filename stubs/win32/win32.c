/* Stand-in for the kernel32/user32 functions the project P/Invokes (Module1, Win32Console),
 * so that Mono binds them on Linux. Built by the host's build into libkernel32.so and
 * libuser32.so beside the program and its plug-ins. */

/* the process has its console already: attaching, allocating and freeing succeed */
int AttachConsole(unsigned int process_id) { return 1; }
int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }

/* STD_INPUT_HANDLE (-10), STD_OUTPUT_HANDLE (-11), STD_ERROR_HANDLE (-12) give the
 * process's file descriptors 0, 1 and 2, which Mono's FileStream takes as handles */
int GetStdHandle(int std_handle) { return -10 - std_handle; }

/* Mono's windows are drawn by Mono itself, with no native scroll bar: the position is 0 */
int GetScrollPos(int hwnd, int bar) { return 0; }
