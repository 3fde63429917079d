/*
 * View model for one agent's mark on the mini map. It exposes data-bound properties to the
 * Gauntlet UI: an on-top flag, the alive or dead state, offsets, color and an alive flag. Each
 * setter raises OnPropertyChanged only when the value changes, except AgentAlive, which always
 * raises it. The color depends on whether the agent is the main agent, a player ally or an enemy,
 * and it is recomputed only when the team's ally status changes.
 */
using MiniMap.Widgets;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace MiniMap.View
{
    public class AgentMarkVM : ViewModel
    {
        private bool _Uppermost;
        private MarkState _State;
        private float _XOffset;
        private float _YOffset;
        private Color _GlobalColor;
        /// <summary>
        /// The constructor reads agent.Team, so the agent must already have a team when its mark is
        /// created.
        /// </summary>
        public Agent agent;
        private bool _AgentAlive;
        /// <summary>
        /// Cached ally status that UpdateColor compares against to detect a side change.
        /// </summary>
        bool IsAlly;

        public AgentMarkVM(Agent ag)
        {
            agent = ag;
            IsAlly = agent.Team.IsPlayerAlly;
            ChangeColor();
        }
        [DataSourceProperty]
        public bool Uppermost
        {
            get
            {
                return this._Uppermost;
            }
            set
            {
                if (this._Uppermost != value)
                {
                    this._Uppermost = value;
                    base.OnPropertyChanged("Uppermost");
                }
            }
        }


        [DataSourceProperty]
        public MarkState State
        {
            get
            {
                return this._State;
            }
            set
            {
                if (this._State != value)
                {
                    this._State = value;
                    base.OnPropertyChanged("State");
                }
            }
        }

        [DataSourceProperty]
        public float XOffset
        {
            get
            {
                return this._XOffset;
            }
            set
            {
                if (this._XOffset != value)
                {
                    this._XOffset = value;
                    base.OnPropertyChanged("XOffset");
                }
            }
        }

        [DataSourceProperty]
        public float YOffset
        {
            get
            {
                return this._YOffset;
            }
            set
            {
                if (value != this._YOffset)
                {
                    this._YOffset = value;
                    base.OnPropertyChanged("YOffset");
                }
            }
        }

        [DataSourceProperty]
        public Color GlobalColor
        {
            get
            {
                return this._GlobalColor;
            }
            set
            {
                if (value != this._GlobalColor)
                {
                    this._GlobalColor = value;
                    base.OnPropertyChanged("GlobalColor");
                }
            }
        }

        [DataSourceProperty]
        public bool AgentAlive
        {
            get
            {
                return this._AgentAlive;
            }
            set
            {
                this._AgentAlive = value;
                base.OnPropertyChanged("AgentAlive");
            }
        }
        /// <summary>
        /// Recolors only when the cached flag differs from the team's current status. For example,
        /// if IsPlayerAlly goes from true to false, the mark changes from green to red.
        /// </summary>
        public void UpdateColor()
        {
            if (IsAlly == agent.Team.IsPlayerAlly)
            {
                return;
            }
            else
            {
                IsAlly = agent.Team.IsPlayerAlly;
                ChangeColor();
            }
        }

        /// <summary>
        /// The main agent gets blue (0, 0.5, 0.7) and is drawn uppermost, allies get green, and
        /// everyone else gets red. Uppermost is reset from IsMainAgent on every call.
        /// </summary>
        private void ChangeColor()
        {
            Color color = Color.Black;

            Uppermost = agent.IsMainAgent;
            if (agent.IsMainAgent)
            {
                color = new Color(0, 0.5f, 0.7f, 1f);
            }
            else if (IsAlly)
                color = new Color(0.3f, 0.86f, 0.35f, 1f);
            else
            {
                color = new Color(1, 0f, 0, 1f);
            }
            GlobalColor = color;
        }



        public bool UpdatePosition()
        {
            if (agent == null || !agent.IsActive())
            {

                return false;
            }

            return false;
        }
    }
}
