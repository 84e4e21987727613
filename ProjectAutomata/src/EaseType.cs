/*
 * Byte-sized easing curve choice: linear, plus quadratic, quartic and elastic curves in in, out
 * and in-out forms.
 */
namespace ProjectAutomata
{
	public enum EaseType : byte
	{
		Linear,
		QuadraticEaseIn,
		QuadraticEaseOut,
		QuadraticEaseInOut,
		QuarticEaseIn,
		QuarticEaseOut,
		QuarticEaseInOut,
		ElasticEaseOut,
		ElasticEaseIn,
		ElasticEaseInOut
	}
}
