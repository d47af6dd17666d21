/// <summary>
/// Declares two callback signatures: a parameterless one, and an int-returning hook callback.
/// </summary>
internal delegate void voiddelegate();
internal delegate int hooktrigger(int code, uint wParam, int lParam);
