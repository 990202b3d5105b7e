/*
 * Stand-in for the Windows call GetGuiResources (User32) under mono, which has no user32. Program.Main's
 * error path logs the process's GDI and USER handle counts before it shows its own message; Linux knows no
 * such handles, so both counts are 0. Built as libuser32stub.so into the output folder (user32.targets) and
 * found by mono through the dllmap line of 012's App.config (not named libuser32.so, so that the user32
 * imports of the other parts, which mono probes by that name, are not bound to it).
 */
int GetGuiResources(void *process, int flags)
{
    return 0;
}
