/*
 * Declares a tooltip with a caption and content plus two caption-and-link pairs, one for media and
 * one for more information, all read-write strings.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface ILinkedToolTip : IPublicInterface
	{
		string LinkedTooltipCaption { get; set; }
		string LinkedTooltipContent { get; set; }
		string LinkedTooltipMediaCaption { get; set; }
		string LinkedTooltipMediaLink { get; set; }
		string LinkedTooltipMoreInfoCaption { get; set; }
		string LinkedTooltipMoreInfoLink { get; set; }
	}
}
