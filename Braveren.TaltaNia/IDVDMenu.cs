/*
 * Reads one DVD menu: its UID, page renderer, duration, selection, scene-selection and
 * auto-linking state, and the state of its next and previous buttons. Links are addressed either
 * by an index or by a UID, and GetLinkUID and GetLinkIndex convert between the two. Pages are
 * addressed by page index, and buttons by a page index together with a button index within that
 * page. Links_GetPageAndButtonIndex maps a link index to the page and button showing it, and
 * Page_GetLinkIndex and Page_GetLinkUID map the other way.
 */
namespace Braveren.TaltaNia
{
    public interface IDVDMenu : IObjectSnapshot, IQueryInterface
    {
        uint UID { get; }
        ID PageRendererId { get; }
        uint LinkCount { get; }
        MTime Duration { get; }
        bool Selected { get; }
        bool IsSceneSelection { get; }
        bool IsAutoSceneLinkingMode { get; }
        eNextPreviousButtonState NextButtonState { get; }
        eNextPreviousButtonState PreviousButtonState { get; }

        uint GetLinkUID(uint uIndex);
        uint GetLinkIndex(uint linkUID);
        uint Links_GetRenderID(uint uIndex);
        uint Link_GetTargetUID(uint uIndex);
        bool Links_GetPageAndButtonIndex(uint uLinkIndex, out uint uPageIndex, out uint uButtonIndex);

        uint PageCount { get; }

        bool Page_Button_IsAutoplay(uint uPageIndex, uint uButtonIndex);
        bool Page_Button_IsDefault(uint uPageIndex, uint uButtonIndex);
        bool Page_Button_IsSelected(uint uPageIndex, uint uButtonIndex);
        string Page_Button_GetName(uint uPageIndex, uint uButtonIndex);
        string Page_Button_GetTemplateName(uint uPageIndex, uint uButtonIndex);
        uint Page_GetNButtons(uint uPageIndex);
        uint Page_GetDefaultLinkUID(uint uPageIndex, bool bIncludeUnlinkedButtons);
        bool Page_GetNonDefaultRange(uint uPageIndex, out MTime tStart, out MTime tEnd);
        uint Page_GetLinkIndex(uint uPageIndex, uint uButtonIndex);
        uint Page_GetLinkUID(uint uPageIndex, uint uButtonIndex);
    }
}
