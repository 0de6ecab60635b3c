/// <summary>
/// Three modes for positions past an end: clamp, loop or ping-pong.
/// </summary>
public enum CurvyClamping
{
	Clamp, Loop, PingPong
}
