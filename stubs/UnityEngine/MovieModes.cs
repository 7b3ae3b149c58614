// Stand-in for UnityEngine's FullScreenMovieControlMode and FullScreenMovieScalingMode enums.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
}
