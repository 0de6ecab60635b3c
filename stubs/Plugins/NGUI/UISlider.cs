// Stand-in for NGUI's UISlider: a progress bar the player can drag (dragging is not simulated).
public class UISlider : UIProgressBar
{
}
