/*
 * Holds the mini map's user settings and answers the LPConfigView options screen's questions about
 * them. For each setting key it gives a localized label and description, the numeric bounds of the
 * float settings and the number of choices of the location selector. Keys are property names;
 * descriptions add "_description" and selector choices add "_0" to "_2". One shared copy lives in
 * Instance. MiniMapStart loads it from config.xml and replaces it each time the config screen
 * saves.
 */
using LPConfigView.OptionViews.Config;
using TaleWorlds.Localization;

namespace MiniMap
{
    public  class MiniMapConfig:IConfigOption
    {
        /// <summary>
        /// Read every frame by MiniMapWidget. It is assigned in MiniMapStart.OnSubModuleLoad and
        /// again on each save from the config screen.
        /// </summary>
        public static MiniMapConfig Instance;

        /// <summary>
        /// Each TextObject id is the key itself, for example {=MapSize_description}, so a
        /// localization entry with that id can replace the English text that follows it. Keys not
        /// listed get a fixed placeholder string.
        /// </summary>
        public override string GetTranslate(string name)
        {
            switch (name)
            {
                case nameof(MapReversal):
                    return new TextObject("{=" + name + "}Map Reversal").ToString();
                case nameof(MapReversal) + "_description":
                    return new TextObject("{=" + name + "}Reverse the position and direction of the units on the map").ToString();

                case nameof(IsEnableLog):
                    return new TextObject("{=" + name + "}EnableLog").ToString();
                case nameof(IsEnableLog) + "_description":
                    return new TextObject("{=" + name + "}Record the mod run log operation, {newline} so that when an error is encountered,{newline} it can be recorded and fed back to the author in time").ToString();

                case nameof(MapSize):
                    return new TextObject("{=" + name + "}Map Size").ToString();
                case nameof(MapSize) + "_description":
                    return new TextObject("{=" + name + "}Set the size of the mini map on the screen").ToString();

                case nameof(MapOpactiy) :
                    return new TextObject("{=" + name + "}Map Opactiy").ToString();
                case nameof(MapOpactiy) + "_description" :
                    return new TextObject("{=" + name + "}Set the transparency displayed on the screen,{newline} 0 is invisible").ToString();

                case nameof(MapLocation) :
                    return new TextObject("{=" + name + "}Map Location").ToString();
                case nameof(MapLocation) + "_description" :
                    return new TextObject("{=" + name + "}Set the location of the small map on the screen {newline}according to personal preferences").ToString();
                // The choice labels are indexed to match MapLocation values 0 to 2, which
                // MiniMapWidget.UpdateLocation turns into top-left, top-right and bottom-left
                // alignment.
                case nameof(MapLocation) + "_0" :
                    return new TextObject("{=" + name + "}Top left corner").ToString();
                case nameof(MapLocation) + "_1" :
                    return new TextObject("{=" + name + "}Upper right corner").ToString();
                case nameof(MapLocation) + "_2":
                    return new TextObject("{=" + name + "}Lower left quarter").ToString();
            }
            return "<No translation found>";
        }

        public override object GetNewConfig()
        {
            return new MiniMapConfig();
        }

        /// <summary>
        /// Upper bound for each float setting: MapSize may go to 2.0 and MapOpactiy to 1. Any other
        /// name falls back to 1.
        /// </summary>
        public override float GetFloatMax(string name)
        {
            if (name == nameof(MapSize))
            {
                return 2.0f;
            }
            else if(name == nameof(MapOpactiy))
            {
                return 1f;
            }

            return 1;
        }

        /// <summary>
        /// Lower bounds: MapSize stops at 0.1, and MapOpactiy stops at 0, which makes the map
        /// invisible. Any other name gets 0.
        /// </summary>
        public override float GetFloatMin(string name)
        {
            if (name == nameof(MapSize))
            {
                return 0.1f;
            }
            else if (name == nameof(MapOpactiy))
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// MapLocation returns 3, which matches its three choice labels _0 to _2. Every other name
        /// returns 1.
        /// </summary>
        public override int GetSelectLimit(string name)
        {
            if (name == nameof(MapLocation))
            {
                return 3;
            }
            return 1;
        }

        //Map Reversal
        public bool MapReversal { get; set; } = false;

        //Map Size
        public float MapSize { get; set; } =   1;// local maxValue = 2.0
        // local minValue = 0.1

        //Map Opactiy
        public float MapOpactiy { get; set; } = 1;// local maxValue = 1.0
        // local minValue = 0.0

        //Map Location
        public int MapLocation { get; set; } = 0; // local minValue = 0  local maxValue = 3
    }
}
