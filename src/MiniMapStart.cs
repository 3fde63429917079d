/*
 * Module entry point. On load it sets the log path, reads MiniMapConfig from config.xml through a
 * shared ConfigManager, and registers a main-menu option that opens the config screen. On the
 * first game start it loads each image under the SpritePart folder into the Gauntlet sprite data,
 * one sprite category per image. A mission gets a MiniMapLogic only when it has a scene and a
 * MissionCombatantsLogic.
 */
using LPConfigView.OptionViews;
using LPConfigView.OptionViews.Config;
using MiniMap.View;
using System;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.TwoDimension;
using static MiniMap.Utils.CustomResourceManager;


namespace MiniMap
{
    public class MiniMapStart : MBSubModuleBase
    {
        /// <summary>
        /// The path is built on the game's base path. The same manager both loads and saves the
        /// config.
        /// </summary>
        public static ConfigManager Instance = new ConfigManager(
          BasePath.Name + "Modules\\MiniMap\\config.xml");

        /// <summary>
        /// Set before the sprites load, so they are registered only on the first OnGameStart of the
        /// process.
        /// </summary>
        private bool IsLoad;
        protected override void OnSubModuleLoad()
        {
            string MBLogPath = BasePath.Name + "Modules\\MiniMap\\MBLog.txt";
            LPLog.LogPath = MBLogPath;
            LPLog.Log($"OnSubModuleLoad");


            //载入配置信息
            try
            {
                // If loading throws, the error is only logged, and MiniMapConfig.Instance keeps
                // its previous value, which is null at first.
                MiniMapConfig.Instance = MiniMapStart.Instance.Load<MiniMapConfig>();
                LPLog.Log($"加载配置");
            }
            catch (Exception ex)
            {
                LPLog.LogError(ex);
            }


            try
            {
                // When chosen, the option pushes an LPConfigScreen bound to the current instance.
                // The save callback receives the edited config, makes it the shared instance and
                // writes it to config.xml.
                Module.CurrentModule.AddInitialStateOption(
                    new InitialStateOption("MMConfig",
                    new TextObject("{=MiniMapOptionName}MiniMapOption"), 8888, () =>
                    {
                        string titleText = new TextObject("{=MiniMapOptionName}MiniMapOption").ToString();
                        ScreenManager.PushScreen(new LPConfigScreen(titleText, MiniMapConfig.Instance, c =>
                        {
                            MiniMapConfig.Instance = (MiniMapConfig)c;
                            Instance.SaveConfig(MiniMapConfig.Instance);
                        }));
                    }, isDisabled: false));
            }
            catch (Exception ex)
            {
                LPLog.LogError(ex);
            }
        }


        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            try
            {
                if (!IsLoad)
                {
                    IsLoad = true;
                    string spritepath = "Modules/MiniMap/GUI/GauntletUI/SpritePart/";
                    loadPicture_SpritePart(spritepath);//载入资源
                }
            }
            catch (Exception ex)
            {
                // Rethrows after logging. IsLoad is already true at this point, so a failed sprite
                // load is not tried again on a later game start.
                LPLog.LogError(ex.ToString());
                throw;
            }
        }

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            LPLog.Instance.LogInfo("OnMissionBehaviourInitialize");
            // Missions without a scene or without MissionCombatantsLogic get no mini map.
            if (Mission.Current.Scene != null && Mission.Current.GetMissionBehaviour<MissionCombatantsLogic>() != null)
            {
                Mission.Current.AddMissionBehaviour(new MiniMapLogic());
            }
        }

        protected override void OnApplicationTick(float dt)
        {
        }

        #region Methods

        //载入照片
        private void loadPicture_SpritePart(string spritepath)
        {
            // Collects every resource under spritepath. Each path in UIlists becomes one category
            // holding a single sprite that covers the whole image.
            ResourceDepotCopy resourceDepot = new ResourceDepotCopy(BasePath.Name);
            resourceDepot.AddLocation(spritepath);
            resourceDepot.CollectResources();
            SpriteData spriteData = UIResourceManager.SpriteData;

            foreach (var path in resourceDepot.UIlists)
            {
                string[] pathParts = path.Split('/');
                // For "Modules/MiniMap/GUI/GauntletUI/SpritePart/mark.png", sprite_name is
                // "mark.png" and folderPath is the folder with a trailing "/".
                string sprite_name = pathParts[pathParts.Length - 1];
                string folderPath = "";
                for (int i = 0; i < pathParts.Length - 1; i++)
                {
                    folderPath = folderPath + pathParts[i] + "/";
                }


                TaleWorlds.Engine.Texture texture = TaleWorlds.Engine.Texture.LoadTextureFromPath(sprite_name, folderPath);

                string CategoryName = "";
                // Files directly inside an SPPerks folder get that folder name and a backslash as
                // a prefix, so SPPerks/icon.png becomes SPPerks\icon. Other files use only the
                // bare name.
                if (pathParts[pathParts.Length-2] == "SPPerks")
                {
                    CategoryName = CategoryName + pathParts[pathParts.Length - 2] + "\\";
                }
                
                // Every dot-separated part except the last is joined without dots: "a.b.png" gives
                // "ab". A file name with no dot adds nothing to the category name.
                string[] nameParts = sprite_name.Split('.');
                for (int i = 0; i < nameParts.Length-1; i++)
                {
                    CategoryName += nameParts[i];
                }
   
                SpriteCategory spriteCategory = new SpriteCategory(CategoryName, spriteData, 1);
                // One sheet sized to the whole texture; the sprite part below uses the same width
                // and height.
                spriteCategory.SheetSizes = new Vec2i[1] { new Vec2i(texture.Width, texture.Height) };
                spriteData.SpriteCategories.Add(CategoryName, spriteCategory);

                SpritePart spritePart = new SpritePart(CategoryName, spriteCategory, texture.Width, texture.Height);
                // SheetID counts from 1, so the texture is stored below at sheet index SheetID -
                // 1, which is 0.
                spritePart.SheetID = 1;
                spritePart.SheetX = 1;
                spritePart.SheetY = 1;
                spritePart.UpdateInitValues();

                SpriteGeneric spriteGeneric = new SpriteGeneric(CategoryName, spritePart);
                spriteData.SpriteNames.Add(spriteGeneric.Name, spriteGeneric);

                // The category loads first, and then its sheet 0 is replaced with the engine
                // texture loaded above, so the sprite draws from that file.
                spriteCategory.Load(UIResourceManager.ResourceContext, UIResourceManager.UIResourceDepot);
                spriteData.SpriteCategories[CategoryName].SpriteSheets[spritePart.SheetID - 1] = new TaleWorlds.TwoDimension.Texture(new EngineTexture(texture));

            }
        }
        #endregion Methods
    }
}
