// Stand-in for the native media engine, which is outside this code: the button layout of a DVD
// menu as the engine renders it. A menu's buttons are the button layers of its page
// (DVDProjectDocument.cs), in the order they were made: each under its render id, where its layer
// lies on the page (from the top left, in fractions of the picture).
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class DVDInfo : IDVDInfo
    {
        private class MenuInfo : IDVDMenuInfo
        {
            public IList<IDVDButton> Buttons { get; set; }
        }

        private class Button : IDVDButton, IObjectGeometry
        {
            public int RefId { get; set; }
            public int ButtonId { get { return RefId; } }
            public IObjectGeometry Geometry { get { return this; } }
            public DVDButtonType ButtonType { get; set; }
            public double LeftTopX { get; set; }
            public double LeftTopY { get; set; }
            public double RightBottomX { get; set; }
            public double RightBottomY { get; set; }
        }

        public string Description
        {
            get { return "DVDInfo"; }
        }

        /// <summary>
        /// The buttons of a menu of the stand-in's projects; null for other menus.
        /// </summary>
        public IDVDMenuInfo GetMenuInfo(IDVDProject dvdProject, IDVDMenu menu, VideoFormat videoFormat)
        {
            StandInDVDMenu standIn = menu as StandInDVDMenu;
            Titler page = standIn == null ? null : Titles.Of(standIn.PageRendererId);
            if (page == null)
                return null;
            return new MenuInfo
            {
                Buttons = page.GetTopLevelLayers().Reverse().Where(page.IsDVDButton).Select(id => page[id]).Select(layer => (IDVDButton)new Button
                {
                    RefId = layer.Id,
                    ButtonType = layer.ButtonType,
                    LeftTopX = 0.5 + layer.X - layer.Width / 2,
                    LeftTopY = 0.5 - layer.Y - layer.Height / 2,
                    RightBottomX = 0.5 + layer.X + layer.Width / 2,
                    RightBottomY = 0.5 - layer.Y + layer.Height / 2,
                }).ToList()
            };
        }
    }
}
