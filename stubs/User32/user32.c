/* Stands in for Windows' user32.dll: the keyboard state that GetKeyState reports, which the
   start's key command sets. Built into libUser32.so beside the start's assemblies, where Mono
   finds it for DllImport("User32.dll"). */

static short keys[256];

/* The high bit (0x8000) is set while the key is down. */
short GetKeyState(int key)
{
  return key >= 0 && key < 256 ? keys[key] : 0;
}

void SetKeyState(int key, int down)
{
  if (key >= 0 && key < 256) keys[key] = down ? (short)0x8000 : 0;
}
