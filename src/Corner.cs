/// <summary>
/// The window frame's corners, as the screens name them for Frame.AttachToCorner.
/// </summary>
public enum Corner { LeftTop, RightTop, LeftDown, RightDown }
