/*
 * Holds an image's width and height, both in millimetres.
 */
namespace ZENTEFEN.Reporting;

public sealed class ImageSize
{
	public double WidthInMm;

	public double HeightInMm;
}
