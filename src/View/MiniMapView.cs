/*
 * Builds the data source for a mission mini map: the constructor finds the x/y bounding box of
 * every mission boundary point, derives a scale so the map fits a fixed width, and publishes the
 * panel sizes. Callers add agents through AddMark, which puts at most one mark per agent into
 * AgentMarkList. UpdatePosition is then called repeatedly to move each mark relative to the map
 * centre, to turn marks of agents that are no longer active into dead marks, and to drop marks
 * that have no agent. Sizes are set once in the constructor, while positions read Scaling, and so
 * the configured MapSize, on every call.
 */
using MiniMap.Widgets;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace MiniMap.View
{
    public class MiniMapView : ViewModel
    {
        /// <summary>
        /// Only x and y are filled in; the constructor seeds min with float.MaxValue and max with
        /// float.MinValue so that the first boundary point replaces both.
        /// </summary>
        Vec3 minPos;
        Vec3 maxPos;
        Vec3 centerPos;
        float mapW;
        float mapH;
        /// <summary>
        /// The stored factor is multiplied by the configured MapSize on every read, so setting this
        /// property and then reading it back gives a different value unless MapSize is 1.
        /// </summary>
        float Scaling
        {
            get
            {
                return _scaling * MiniMapConfig.Instance.MapSize;
            }
            set
            {
                _scaling = value;
            }
        }

        protected float _scaling = 0.6f;
        float MaxWidth = 430f;

        readonly Mission _mission;
        public MiniMapView(Mission m)
        {
            _mission = m;
            minPos.x = float.MaxValue;
            minPos.y = float.MaxValue;
            maxPos.x = float.MinValue;
            maxPos.y = float.MinValue;
            // Points from all boundaries are merged into one box, so the map spans the union of
            // every boundary.
            foreach (var bound in _mission.Boundaries)
            {
                foreach (var p in bound.Value)
                {
                    if (minPos.x > p.x)
                        minPos.x = p.x;
                    if (minPos.y > p.y)
                        minPos.y = p.y;

                    if (maxPos.x < p.x)
                        maxPos.x = p.x;
                    if (maxPos.y < p.y)
                        maxPos.y = p.y;
                }
            }
            mapW = maxPos.x - minPos.x;
            mapH = maxPos.y - minPos.y;
            FixedSize();
            // Since FixedSize sets the factor to MaxWidth / mapW, the width works out to 430 *
            // MapSize + 10. For example, with mapW 200, mapH 100 and MapSize 1, the width is 440,
            // the height is 100 * 2.15 + 10 = 225, and the inner sizes below are 420 and 205.
            SuggestedWidth = mapW * Scaling + 10;
            SuggestedHeight = mapH * Scaling + 10;
            SuggestedWidth2 = mapW * Scaling -10;
            SuggestedHeight2 = mapH * Scaling -10;
            // This is the midpoint of the box; GetPosition measures every agent from this point.
            centerPos = new Vec3(minPos.x + mapW * 0.5f,minPos.y + mapH * 0.5f,0,-1);
        }
        void FixedSize()
        {
            Scaling = MaxWidth / mapW;
        }

        bool _IsEnabled;
        [DataSourceProperty]
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        private float _SuggestedWidth;
        [DataSourceProperty]
        public float SuggestedWidth
        {
            get
            {
                return _SuggestedWidth;
            }
            set
            {
                if (value != _SuggestedWidth)
                {
                    _SuggestedWidth = value;
                    OnPropertyChanged(nameof(SuggestedWidth));
                }
            }
        }
        private float _SuggestedHeight;
        [DataSourceProperty]
        public float SuggestedHeight
        {
            get
            {
                return _SuggestedHeight;
            }
            set
            {
                if (value != _SuggestedHeight)
                {
                    _SuggestedHeight = value;
                    OnPropertyChanged(nameof(SuggestedHeight));
                }
            }
        }

        private float _SuggestedWidth2;
        [DataSourceProperty]
        public float SuggestedWidth2
        {
            get
            {
                return _SuggestedWidth2;
            }
            set
            {
                if (value != _SuggestedWidth2)
                {
                    _SuggestedWidth2 = value;
                    OnPropertyChanged(nameof(SuggestedWidth2));
                }
            }
        }
        private float _SuggestedHeight2;
        [DataSourceProperty]
        public float SuggestedHeight2
        {
            get
            {
                return _SuggestedHeight2;
            }
            set
            {
                if (value != _SuggestedHeight2)
                {
                    _SuggestedHeight2 = value;
                    OnPropertyChanged(nameof(SuggestedHeight2));
                }
            }
        }


        MBBindingList<AgentMarkVM> _AgentMarkList = new MBBindingList<AgentMarkVM>();
        // Агенты для отображения на карте
        [DataSourceProperty]
        public MBBindingList<AgentMarkVM> AgentMarkList
        {
            get
            {
                return _AgentMarkList;
            }
            set
            {
                if (_AgentMarkList != value)
                {
                    _AgentMarkList = value;
                    OnPropertyChanged("AgentMarkList");
                }
            }
        }

        /// <summary>
        /// 添加标记，需要根据实际情况添加
        /// </summary>
        public void AddMark(Agent ag)
        {
            if (!ag.IsActive())
                return;
            // SingleOrDefault throws if two marks share an agent, so this method must stay the
            // only path that adds marks and must keep the one-mark-per-agent rule.
            var item = AgentMarkList.SingleOrDefault(t => t.agent == ag);
            if(item == null)
            {
                var n = new AgentMarkVM(ag);
                AgentMarkList.Add(n);
                n.agent = ag;
                n.RefreshValues();
            }
        }
        /// <summary>
        /// 将然后标为死亡（注意，这个不是从集合中移除）
        /// </summary>
        public void MarkDead(AgentMarkVM item)
        {
            // Repeated calls are harmless, because a mark already in the Die state keeps the
            // colour it was given first.
            if (item.State == MarkState.Die)
                return;

            item.State = MarkState.Die;
            // Dead marks get a green tint for the player's allies and a red tint for everyone
            // else.
            if (item.agent.Team.IsPlayerAlly)
                item.GlobalColor = new Color(0.3f, 0.6f, 0.2f);
            else
                item.GlobalColor = new Color(0.9f, 0.4f, 0.5f);
        }

        public void UpdatePosition()
        {
            // The loop walks backwards so that removing the item at i leaves the indices still to
            // be visited unchanged.
            for (int i = AgentMarkList.Count - 1; i >= 0; i--)
            {
                AgentMarkVM item = AgentMarkList[i];
                if (item.agent != null)
                {
                    if (item.agent.IsActive())
                    {
                        Vec2 pos =  GetPosition(item.agent.Position.AsVec2);
                        item.UpdateColor();
                        // By default x is negated, so the mark's horizontal offset is mirrored;
                        // MapReversal keeps the sign as it is.
                        if (MiniMapConfig.Instance.MapReversal)
                            item.XOffset = pos.x;
                        else
                            item.XOffset = - pos.x;

                        item.YOffset = pos.y;
                    }
                    else if (item.agent.State != AgentState.Active) // 在连接状态下，死亡的物体会被标志为死亡而非移除
                    {
                        // An agent that is not active but whose State is still Active falls
                        // through both branches and keeps its last offset.
                        MarkDead(item);
                    }
                       
                }
                else
                {
                    AgentMarkList.Remove(item);
                }
            }
        }

        /// <summary>
        /// 根据载入传入当前位置，计算具体坐标
        /// </summary>
        public Vec2 GetPosition(Vec2 pos)
        {
            // For example, with centre (100, 50), a Scaling of 2.15 and an agent at (150, 50), the
            // result is (107.5, 0).
            return (pos - centerPos.AsVec2) * Scaling;
        }

    }
}
