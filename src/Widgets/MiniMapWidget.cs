/*
 * Root widget of the mini map that follows MiniMapConfig on each late update. When MapLocation
 * differs from the last applied value, it re-anchors the widget to a screen corner. When the brush
 * alpha differs from MapOpactiy, it copies the opacity over. MiniMapConfig.Instance is read every
 * frame, so it must be set before this widget updates.
 */
using TaleWorlds.GauntletUI;

namespace MiniMap.Widgets
{
    public class MiniMapWidget : Widget
    {
        protected int _nowLocation;
        private bool isInit = false;
        public MiniMapWidget(UIContext context) : base(context)
        {
            // Runs while _nowLocation is still 0, so the widget starts anchored top-left.
            UpdateLocation();
        }
        public void Init() 
        {
            isInit = true;
        }
        public void UpdateLocation()
        {
            // Values outside 0 to 2 leave the current alignment unchanged.
            switch (_nowLocation)
            {
                case 0:
                    this.HorizontalAlignment = TaleWorlds.GauntletUI.HorizontalAlignment.Left;
                    this.VerticalAlignment = TaleWorlds.GauntletUI.VerticalAlignment.Top;
                    break;
                case 1:
                    this.HorizontalAlignment = TaleWorlds.GauntletUI.HorizontalAlignment.Right;
                    this.VerticalAlignment = TaleWorlds.GauntletUI.VerticalAlignment.Top;
                    break;
                case 2:
                    this.HorizontalAlignment = TaleWorlds.GauntletUI.HorizontalAlignment.Left;
                    this.VerticalAlignment = TaleWorlds.GauntletUI.VerticalAlignment.Bottom;
                    break;
            }
        }

        private void UpdateOpactiy()
        {
            Brush.GlobalAlphaFactor = MiniMapConfig.Instance.MapOpactiy;
        }

        protected override void OnLateUpdate(float dt)
        {
            base.OnLateUpdate(dt);
            if (!isInit) 
            {
                Init();
            }


            // Comparing with the last applied value keeps the alignment from being reset every
            // frame.
            if (_nowLocation != MiniMapConfig.Instance.MapLocation)
            {
                _nowLocation = MiniMapConfig.Instance.MapLocation;
                UpdateLocation();
            }
            if (Brush.GlobalAlphaFactor != MiniMapConfig.Instance.MapOpactiy)
                UpdateOpactiy();
        }
    }
}
