// The window frame's corners, as the screens name them for Frame.AttachToCorner.
public enum Corner { LeftTop, RightTop, LeftDown, RightDown }
