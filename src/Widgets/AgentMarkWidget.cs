/*
 * Widget for one agent mark that reacts to the bound mark state on each late update. On its first
 * update, an uppermost mark is sized to 10x10 and moved to the last child slot of its parent.
 * After that, a change to Alive reapplies this for uppermost marks. A change to Die swaps in
 * DieSprite and moves the mark to the first child slot.
 */
using TaleWorlds.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.TwoDimension;

namespace MiniMap.Widgets
{
    public class AgentMarkWidget : Widget
    {
        MarkState nowState;
        public Sprite DieSprite { get; set; }
        public MarkState AgnetMarkState { get; set; }
        public bool IsUppermost { get; set; } = false;
        public AgentMarkWidget(UIContext context) : base(context)
        {
            // Starts as Alive, so a bound state of Alive triggers nothing in UpdateState until the
            // state differs.
            nowState = MarkState.Alive;
        }
        private bool IsInit = false;
        protected override void OnLateUpdate(float dt)
        {
            base.OnLateUpdate(dt);
            if (!IsInit)
            {
                IsInit = true;
                if (IsUppermost)
                {
                    this.SuggestedWidth = 10;
                    this.SuggestedHeight = 10;
                    this.SetSiblingIndex(ParentWidget.ChildCount - 1);
                }
            }
            UpdateState();
        }

        private void UpdateState()
        {
            try
            {
                // Acts only on transitions. The tracked state is updated before the switch, so
                // each change is handled once.
                if (nowState != AgnetMarkState)
                {
                    nowState = AgnetMarkState;
                    switch (nowState)
                    {
                        case MarkState.Alive:
                            if (IsUppermost)
                            {
                                this.SuggestedWidth = 10;
                                this.SuggestedHeight = 10;
                                this.SetSiblingIndex(ParentWidget.ChildCount - 1);
                            }
                            break;
                        case MarkState.Die:
                            this.Sprite = DieSprite;
                            this.SetSiblingIndex(0);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LPLog.LogError(ex);
                throw;
            }
        }
    }
}
