/*
 * Stand-in for the Windows calls of User32 that the client's code makes under mono, which has no user32.
 * GetGuiResources: Program.Main's error path logs the process's GDI and USER handle counts before it shows
 * its own message; Linux knows no such handles, so both counts are 0.
 * CreateCaret, ShowCaret, DestroyCaret, SendMessage, SetScrollPos, GetScrollPos: the multi-line field editor
 * (ucFieldEditor, MultilineEditor) shapes the caret and asks and keeps line and scroll positions of its text box; mono's
 * text box draws its own caret and scrolls by itself, so these do nothing, succeed and report line 0, position 0.
 * DestroyIcon: an icon set (Core) frees the icon handles of its entries; mono's icons hold no such handle, so
 * there is nothing to free.
 * Built as libuser32stub.so into the output folder (user32.targets) and found by mono through dllmap lines
 * (the client's App.config, ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor.dll.config, Core's
 * ELVAZO.NetworkClient.Core.dll.config); not named
 * libuser32.so, so that the user32 imports of the other parts, which mono probes by that name, are not bound to it.
 */
int GetGuiResources(void *process, int flags)
{
    return 0;
}

int CreateCaret(void *window, void *bitmap, int width, int height)
{
    return 1;
}

int ShowCaret(void *window)
{
    return 1;
}

int DestroyCaret(void)
{
    return 1;
}

int SendMessage(void *window, unsigned int message, int wParam, int lParam)
{
    return 0;
}

int SetScrollPos(void *window, int bar, int position, int redraw)
{
    return 0;
}

int GetScrollPos(void *window, int bar)
{
    return 0;
}

int DestroyIcon(void *icon)
{
    return 1;
}
