/*
 * Stand-in for the Windows shell's ShellExecute (shell32.dll), which PublicMethod.OpenUrl calls,
 * built as libshell32.so. It opens nothing: it writes one line with the operation and the file
 * to standard output and returns a success value (greater than 32), as Windows does.
 */
#include <stdint.h>
#include <stdio.h>

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters,
                   const char *directory, int show)
{
    printf("ShellExecute %s %s\n", operation ? operation : "(null)", file ? file : "(null)");
    fflush(stdout);
    return (void *)(intptr_t)42;
}
