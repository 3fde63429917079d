/*
 * Per-mission logic that owns the on-screen mini map. The view is built the first time MiniMapView
 * is read: a Gauntlet layer is added to the top mission screen, and the MiniMapView movie is
 * loaded with the view model as its data source. Each human agent built in the mission gets a
 * mark. On each tick the M key toggles the map, and while the map is enabled its positions are
 * refreshed.
 */
using MiniMap.View;
using System;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Screen;
using static MiniMap.Utils.CustomResourceManager;

namespace MiniMap
{
    public class MiniMapLogic : MissionLogic
    {
        #region Properties

        private MiniMapView miniMapView;
        /// <summary>
        /// Reading this property can build the UI. CreateUI expects ScreenManager.TopScreen to be a
        /// MissionScreen at the moment of the first read.
        /// </summary>
        public MiniMapView MiniMapView
        {
            get
            {
                if(miniMapView == null)
                {
                    CreateUI();
                }

                return miniMapView;
            }
        }
        #endregion Properties

        #region Methods

        public override void EarlyStart()
        {
            base.EarlyStart();
        }

        private void CreateUI()
        {
            LPLog.Instance.LogInfo("创建视图UI");
            var missionscreen = ScreenManager.TopScreen as MissionScreen;

            var gauntletLayer = new GauntletLayer(-1, "GauntletLayer");
            missionscreen.AddLayer(gauntletLayer);


            // The field is set before LoadMovie and the next lines read MiniMapView, so the getter
            // returns this instance and does not call CreateUI again.
            miniMapView = new MiniMapView(Mission);
            gauntletLayer.LoadMovie("MiniMapView", MiniMapView);
            MiniMapView.IsEnabled = true;

            LPLog.Instance.LogInfo("创建视图UI结束");
        }
        public override void OnAgentBuild(Agent agent, Banner banner)
        {
            base.OnAgentBuild(agent, banner);
            // Only human agents get a mark; mounts and other non-human agents are skipped.
            if (agent.IsHuman)
            {
                try
                {
                    MiniMapView.AddMark(agent);
                }
                catch (Exception ex)
                {
                    LPLog.LogError(ex.ToStringFull());
                    // Logs the full exception chain and then rethrows, so the failure still
                    // reaches the mission.
                    throw;
                }

            }

        }


        /// <summary>
        /// Shows a Windows Forms message box with the message and, when given, the formatted
        /// exception. A whitespace-only title becomes empty.
        /// </summary>
        public static void ShowError(string message, string title = "", Exception exception = null)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                title = "";
            }


            System.Windows.Forms.MessageBox.Show(message + "\n\n" + exception?.ToStringFull(), title);
        }


        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            try
            {
                // This reads MiniMapView, so pressing M can be the step that first builds the UI.
                if (Input.IsKeyPressed(InputKey.M) == true)
                {
                    //打开关闭小地图
                    MiniMapView.IsEnabled = !MiniMapView.IsEnabled;
                }
                if (MiniMapView != null && MiniMapView.IsEnabled == true)
                {
                    MiniMapView?.UpdatePosition();
                }

            }
            catch (Exception ex)
            {
                // Errors thrown during a tick are logged and not rethrown, so the mission keeps
                // ticking.
                LPLog.LogError(ex);
            }
        }

        #endregion
    }
}
