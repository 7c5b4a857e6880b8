/*
 * Runs the launcher's settings panel. It shows graphics and sound options in Russian or English,
 * keeps the static GameSetting fields in step with the controls, and on Apply writes those fields
 * to the graphic and sound XML option files. UpdatePosition is the entry path: it places the
 * window beside MainWindow.MW, then ChangeLanguage relabels the controls, rebuilds the combo items
 * and calls Option, which loads both files and pushes their values into the controls. After that,
 * each control's change handler copies its value into GameSetting, so Apply saves GameSetting, not
 * the controls. OK and close hide the window through Opacity.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace Launcher
{
    public partial class Setting : Window
    {
        #region Переменные

        /// <summary>
        /// Created anew on every Apply click, after the previous one is stopped. It clears the
        /// status label one second after the last save.
        /// </summary>
        private static DispatcherTimer dispTimer;

        /// <summary>
        /// Items for screenComboBox, rebuilt on every ChangeLanguage call. Each Id equals its
        /// position in the list, and that position is the number stored in GameSetting.screenMode,
        /// so reordering the entries would change what every saved screen mode means.
        /// </summary>
        private static List<ScreenData> ListScreenMode;
        /// <summary>
        /// Items for smoothingComboBox, with the same rule as ListScreenMode: Id equals position, which
        /// equals the stored anti-aliasing value.
        /// </summary>
        private static List<ScreenData> ListSmoothing;

        #endregion

        #region Конструктор

        /// <summary>
        /// The window starts fully transparent rather than hidden. It becomes visible only when
        /// UpdatePosition sets Opacity to 1, after the labels and option values are filled in.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
            Opacity = 0;
        }

        #endregion

        /// <summary>
        /// Shows the panel. It pins the window to a fixed offset from the main window, refreshes
        /// the language and the loaded option values, and only then makes the window visible.
        /// Because ChangeLanguage ends by calling Option, each show calls the GameSetting load
        /// methods again before the controls are filled.
        /// </summary>
        public void UpdatePosition()
        {
            // The offsets are fixed, so the panel moves with the main window only when this method
            // runs. For example, with the main window at Left 100 and Top 50, the panel lands at
            // Left 338 and Top 248.
            Top = MainWindow.MW.Top + 198;
            Left = MainWindow.MW.Left + 238;
            ChangeLanguage();
            // Set last, so the window never appears with stale labels or unselected combos.
            Opacity = 1;
        }

        #region Загрузка языка

        /// <summary>
        /// Relabels every text control for the current language, rebuilds both combo item lists
        /// with labels in that language, and binds them to their combos. It then calls Option, even
        /// when the relabelling threw, so the controls still receive the stored values.
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                // New lists are built on every call instead of clearing the old ones, so each
                // combo receives a fresh ItemsSource reference and rebinds to it.
                ListScreenMode = new List<ScreenData>();

                ListSmoothing = new List<ScreenData>();

                // Only the exact string "rus" selects Russian. Any other value, including null or
                // an empty string, falls through to the English branch.
                if (Data.LANGUAGES_GAME == "rus")
                {
                    TextBlockTitle.Text = "Системные настройки";
                    TextBlockGraphic.Text = "Графика";
                    TextBlockScreenMode.Content = "Режим экрана";
                    TextBlockResolution.Content = "Разрешение";
                    TextBlockSmoothing.Content = "Сглаживание";
                    TextBlockGraphic2.Content = "Графика";
                    TextBlockGraphic2Min.Content = "Мин.";
                    TextBlockGraphic2Max.Content = "Макс.";

                    TextBlockSound.Text = "Звук";
                    TextBlockAllSound.Content = "Весь звук";
                    TextBlockAllSoundMin.Content = "Мин.";
                    TextBlockAllSoundMax.Content = "Макс.";
                    TextBlockMusic.Content = "Музыка";
                    TextBlockMusicMin.Content = "Мин.";
                    TextBlockMusicMax.Content = "Макс.";
                    TextBlockSounds.Content = "Звуки";
                    TextBlockSoundsMin.Content = "Мин.";
                    TextBlockSoundsMax.Content = "Макс.";
                    TextBlockEnvironment.Content = "Окружение";
                    TextBlockEnvironmentMin.Content = "Мин.";
                    TextBlockEnvironmentMax.Content = "Макс.";


                    // screenComboBox
                    ListScreenMode.Add(new ScreenData { Id = 0, Value = "Оконный" });
                    ListScreenMode.Add(new ScreenData { Id = 1, Value = "Полный" });
                    ListScreenMode.Add(new ScreenData { Id = 2, Value = "Псевдо" });

                    // smoothingComboBox
                    ListSmoothing.Add(new ScreenData { Id = 0, Value = "Нет" });
                    ListSmoothing.Add(new ScreenData { Id = 1, Value = "SMAA" });
                    ListSmoothing.Add(new ScreenData { Id = 2, Value = "FXAA" });

                    // Exactly one of the two menus is shown per language. Hidden, unlike
                    // Collapsed, keeps the hidden menu's layout space reserved.
                    MenuRus.Visibility = Visibility.Visible;
                    MenuEng.Visibility = Visibility.Hidden;
                }
                else
                {
                    TextBlockTitle.Text = "System settings";
                    TextBlockGraphic.Text = "Graphic";
                    TextBlockScreenMode.Content = "Screen Mode";
                    TextBlockResolution.Content = "Resolution";
                    TextBlockSmoothing.Content = "Anti-aliasing";
                    TextBlockGraphic2.Content = "General Graphics";
                    TextBlockGraphic2Min.Content = "Min.";
                    TextBlockGraphic2Max.Content = "Max.";

                    TextBlockSound.Text = "Sound";
                    TextBlockAllSound.Content = "Master";
                    TextBlockAllSoundMin.Content = "Min.";
                    TextBlockAllSoundMax.Content = "Max.";
                    TextBlockMusic.Content = "Music";
                    TextBlockMusicMin.Content = "Min.";
                    TextBlockMusicMax.Content = "Max.";
                    TextBlockSounds.Content = "SFX";
                    TextBlockSoundsMin.Content = "Min.";
                    TextBlockSoundsMax.Content = "Max.";
                    TextBlockEnvironment.Content = "Ambient";
                    TextBlockEnvironmentMin.Content = "Min.";
                    TextBlockEnvironmentMax.Content = "Max.";


                    // screenComboBox
                    ListScreenMode.Add(new ScreenData { Id = 0, Value = "Windowed" });
                    ListScreenMode.Add(new ScreenData { Id = 1, Value = "Full Screen" });
                    ListScreenMode.Add(new ScreenData { Id = 2, Value = "Borderless" });

                    // smoothingComboBox
                    ListSmoothing.Add(new ScreenData { Id = 0, Value = "Not Used" });
                    ListSmoothing.Add(new ScreenData { Id = 1, Value = "SMAA" });
                    ListSmoothing.Add(new ScreenData { Id = 2, Value = "FXAA" });

                    MenuRus.Visibility = Visibility.Hidden;
                    MenuEng.Visibility = Visibility.Visible;
                }

                // Value is the visible text and Id is the selected value. The handlers read
                // SelectedIndex rather than SelectedValue; the two agree only because each Id
                // equals the item's position.
                screenComboBox.DisplayMemberPath = "Value";
                screenComboBox.SelectedValuePath = "Id";
                // On later calls, replacing ItemsSource clears the old selection. The
                // SelectionChanged handlers then copy SelectedIndex -1 into GameSetting. Option
                // runs afterwards to reload the files and select again from GameSetting.
                screenComboBox.ItemsSource = ListScreenMode;

                smoothingComboBox.DisplayMemberPath = "Value";
                smoothingComboBox.SelectedValuePath = "Id";
                smoothingComboBox.ItemsSource = ListSmoothing;
            }
            catch (Exception ex)
            {
                // Failures here are only logged, with no message to the user. The method still
                // goes on to Option.
                Log.WriteLog(ex.ToString());
            }

            // Must come after the new item lists are bound, so that the SelectedIndex values
            // Option assigns point into the current items.
            Option();
        }
        #endregion

        /// <summary>
        /// Loads the graphic option file, then the sound option file, into GameSetting and moves
        /// the values into the controls. Setting a control's value fires its change handler, which
        /// writes the value straight back into GameSetting. The graphics slider is zero-based while
        /// totalSetting starts at 1, so stored level 5 selects slider position 4. If that
        /// assignment changes the slider, Graphics_ValueChanged runs and overwrites the individual
        /// quality fields with that level's preset. Screen mode and anti-aliasing are used directly
        /// as combo indexes.
        /// </summary>
        void Option()
        {
            try
            {
                // разрешение
                GameSetting.LoadGraphicOptionXml();
                // The stored size is turned into a "WIDTHxHEIGHT" key. For example, width 1920 and
                // height 1080 give "1920x1080", which the switch maps to index 16.
                string screenSize = GameSetting.screenWidth.ToString() + "x" + GameSetting.screenHeight.ToString();
                // Each index here must match the position of the same size in resolutionComboBox
                // and the reverse mapping in ResolutionComboBox_SelectedIndexChanged. A size not
                // in the list matches no case and leaves the current selection as it was.
                switch (screenSize)
                {
                    case "800x600": // 0
                        resolutionComboBox.SelectedIndex = 0;
                        break;
                    case "1024x768": // 1
                        resolutionComboBox.SelectedIndex = 1;
                        break;
                    case "1152x864": // 2
                        resolutionComboBox.SelectedIndex = 2;
                        break;
                    case "1176x664": // 3
                        resolutionComboBox.SelectedIndex = 3;
                        break;
                    case "1280x720": // 4
                        resolutionComboBox.SelectedIndex = 4;
                        break;
                    case "1280x768": // 5
                        resolutionComboBox.SelectedIndex = 5;
                        break;
                    case "1280x800": // 6
                        resolutionComboBox.SelectedIndex = 6;
                        break;
                    case "1280x960": // 7
                        resolutionComboBox.SelectedIndex = 7;
                        break;
                    case "1280x1024": // 8
                        resolutionComboBox.SelectedIndex = 8;
                        break;
                    case "1360x768": // 9
                        resolutionComboBox.SelectedIndex = 9;
                        break;
                    case "1366x768": // 10
                        resolutionComboBox.SelectedIndex = 10;
                        break;
                    case "1440x900": // 11
                        resolutionComboBox.SelectedIndex = 11;
                        break;
                    case "1600x900": // 12
                        resolutionComboBox.SelectedIndex = 12;
                        break;
                    case "1600x1024": // 13
                        resolutionComboBox.SelectedIndex = 13;
                        break;
                    case "1600x1200": // 14
                        resolutionComboBox.SelectedIndex = 14;
                        break;
                    case "1680x1050": // 15
                        resolutionComboBox.SelectedIndex = 15;
                        break;
                    case "1920x1080": // 16
                        resolutionComboBox.SelectedIndex = 16;
                        break;
                    case "1920x1200": // 17
                        resolutionComboBox.SelectedIndex = 17;
                        break;
                    case "1920x1440": // 18
                        resolutionComboBox.SelectedIndex = 18;
                        break;
                    case "2560x1440": // 19
                        resolutionComboBox.SelectedIndex = 19;
                        break;
                    case "2560x1600": // 20
                        resolutionComboBox.SelectedIndex = 20;
                        break;
                    case "2560x2048": // 21
                        resolutionComboBox.SelectedIndex = 21;
                        break;
                    case "3200x1800": // 22
                        resolutionComboBox.SelectedIndex = 22;
                        break;
                    case "3200x2048": // 23
                        resolutionComboBox.SelectedIndex = 23;
                        break;
                    case "3200x2400": // 24
                        resolutionComboBox.SelectedIndex = 24;
                        break;
                    case "3440x1440": // 25
                        resolutionComboBox.SelectedIndex = 25;
                        break;
                    case "3840x2160": // 26
                        resolutionComboBox.SelectedIndex = 26;
                        break;
                    case "3840x2400": // 27
                        resolutionComboBox.SelectedIndex = 27;
                        break;
                    case "4096x2160": // 28
                        resolutionComboBox.SelectedIndex = 28;
                        break;
                }

                // режим экрана
                screenComboBox.SelectedIndex = GameSetting.screenMode;

                // сглаживание
                smoothingComboBox.SelectedIndex = GameSetting.antiAliasing;

                // графика
                graphicsSlider.Value = GameSetting.totalSetting - 1;

                // звук
                GameSetting.LoadSoundOptionXml();
                // Stored volumes are ten times the slider value; the ValueChanged handlers
                // multiply by 10 again. For example, a stored totalVolume of 70 sets the master
                // slider to 7, which writes back 70.
                allSoundSlider.Value = GameSetting.totalVolume / 10;
                musicSlider.Value = GameSetting.bgmVolume / 10;
                soundsSlider.Value = GameSetting.soundEffectVolume / 10;
                surroundingsSlider.Value = GameSetting.environmentSoundVolume / 10;
            }
            catch (Exception ex)
            {
                // Any failure while loading or assigning is logged and shown in the current
                // language. Controls set before the failing step keep their new values, and the
                // rest keep whatever they held before.
                Log.WriteLog(ex.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else
                {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }


        #region Окно

        /// <summary>
        /// Перетаскивание окна
        /// </summary>
        private void Drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by pressing on the element this handler is attached
            // to. DragMove returns when the mouse button is released.
            DragMove();
        }

        /// <summary>
        /// Закрытие окна
        /// </summary>
        private void Close_Setting(object sender, RoutedEventArgs e)
        {
            // Clearing the flag before CanStartGame lets the main window see the panel as closed
            // when it decides whether the game may start.
            Data.IS_SETTING_PANEL_OPEN = false;
            MainWindow.MW.CanStartGame();

            // The window stays open and only turns transparent, so UpdatePosition can show it
            // again without creating a new instance. Nothing is saved; edits remain only in
            // GameSetting.
            Opacity = 0;
        }

        #endregion

        #region Информация

        /// <summary>
        /// Режим экрана
        /// </summary>
        private void ScreenComboBox_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's position is stored as-is: 0, 1 and 2 follow the order of ListScreenMode.
            // A cleared selection stores -1.
            GameSetting.screenMode = screenComboBox.SelectedIndex;
        }
        /// <summary>
        /// Turns the selected resolution index back into a width and a height in GameSetting. This
        /// is the inverse of the switch in Option, so both tables must list the same sizes in the
        /// same order.
        /// </summary>
        private void ResolutionComboBox_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index outside 0 to 28, such as -1 when the selection is cleared, matches no case
            // and leaves the stored width and height unchanged.
            switch (resolutionComboBox.SelectedIndex)
            {
                case 0:
                    GameSetting.screenWidth = 800;
                    GameSetting.screenHeight = 600;
                    break;

                case 1:
                    GameSetting.screenWidth = 1024;
                    GameSetting.screenHeight = 768;
                    break;

                case 2:
                    GameSetting.screenWidth = 1152;
                    GameSetting.screenHeight = 864;
                    break;

                case 3:
                    GameSetting.screenWidth = 1176;
                    GameSetting.screenHeight = 664;
                    break;

                case 4:
                    GameSetting.screenWidth = 1280;
                    GameSetting.screenHeight = 720;
                    break;

                case 5:
                    GameSetting.screenWidth = 1280;
                    GameSetting.screenHeight = 768;
                    break;

                case 6:
                    GameSetting.screenWidth = 1280;
                    GameSetting.screenHeight = 800;
                    break;

                case 7:
                    GameSetting.screenWidth = 1280;
                    GameSetting.screenHeight = 960;
                    break;

                case 8:
                    GameSetting.screenWidth = 1280;
                    GameSetting.screenHeight = 1024;
                    break;

                case 9:
                    GameSetting.screenWidth = 1360;
                    GameSetting.screenHeight = 768;
                    break;

                case 10:
                    GameSetting.screenWidth = 1366;
                    GameSetting.screenHeight = 768;
                    break;

                case 11:
                    GameSetting.screenWidth = 1440;
                    GameSetting.screenHeight = 900;
                    break;

                case 12:
                    GameSetting.screenWidth = 1600;
                    GameSetting.screenHeight = 900;
                    break;

                case 13:
                    GameSetting.screenWidth = 1600;
                    GameSetting.screenHeight = 1024;
                    break;

                case 14:
                    GameSetting.screenWidth = 1600;
                    GameSetting.screenHeight = 1200;
                    break;

                case 15:
                    GameSetting.screenWidth = 1680;
                    GameSetting.screenHeight = 1050;
                    break;

                case 16:
                    GameSetting.screenWidth = 1920;
                    GameSetting.screenHeight = 1080;
                    break;

                case 17:
                    GameSetting.screenWidth = 1920;
                    GameSetting.screenHeight = 1200;
                    break;

                case 18:
                    GameSetting.screenWidth = 1920;
                    GameSetting.screenHeight = 1440;
                    break;

                case 19:
                    GameSetting.screenWidth = 2560;
                    GameSetting.screenHeight = 1440;
                    break;

                case 20:
                    GameSetting.screenWidth = 2560;
                    GameSetting.screenHeight = 1600;
                    break;

                case 21:
                    GameSetting.screenWidth = 2560;
                    GameSetting.screenHeight = 2048;
                    break;

                case 22:
                    GameSetting.screenWidth = 3200;
                    GameSetting.screenHeight = 1800;
                    break;

                case 23:
                    GameSetting.screenWidth = 3200;
                    GameSetting.screenHeight = 2048;
                    break;

                case 24:
                    GameSetting.screenWidth = 3200;
                    GameSetting.screenHeight = 2400;
                    break;

                case 25:
                    GameSetting.screenWidth = 3440;
                    GameSetting.screenHeight = 1440;
                    break;

                case 26:
                    GameSetting.screenWidth = 3840;
                    GameSetting.screenHeight = 2160;
                    break;

                case 27:
                    GameSetting.screenWidth = 3840;
                    GameSetting.screenHeight = 2400;
                    break;

                case 28:
                    GameSetting.screenWidth = 4096;
                    GameSetting.screenHeight = 2160;
                    break;
            }
        }
        private void SmoothingComboBox_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is stored directly as the anti-aliasing value written to the file, so
            // ListSmoothing's order defines the meaning of each number.
            GameSetting.antiAliasing = smoothingComboBox.SelectedIndex;
        }
        #endregion

        #region Графика
        /// <summary>
        /// Графика
        /// </summary>
        private void Graphics_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's positions 0 to 6 become totalSetting 1 to 7. Convert.ToInt32 rounds to
            // the nearest integer, with ties going to the even one, so a slider value of 2.5
            // becomes 2 and selects level 3.
            GameSetting.totalSetting = Convert.ToInt32(graphicsSlider.Value) + 1;

            // Each level writes a full preset of the detailed quality fields and returns, so only
            // one preset ever applies. Level 1 is the lowest: almost every quality value is 1, low
            // lighting is on (1), and weather and vsync are off (0). Fields with no entry in any
            // preset, such as brightness or the dx9 and dx11 flags, are never changed here and are
            // saved as they were loaded.
            if (GameSetting.totalSetting == 1) // 001
            {
                GameSetting.textureResolution = 1;
                GameSetting.shadowQuality = 1;
                GameSetting.waterQuality = 1;
                GameSetting.shaderQuality = 1;
                GameSetting.topographyQuality = 1;
                GameSetting.effectQuality = 1;
                GameSetting.particleQuality = 1;
                GameSetting.topographyLod = 1;
                GameSetting.objectLod = 1;
                GameSetting.characterLod = 1;
                GameSetting.characterViewDst = 1;
                GameSetting.objectViewDat = 1;
                GameSetting.backgroundViewDst = 1;
                GameSetting.grassViewDst = 1;
                GameSetting.characterDisplayCnt = 0;
                GameSetting.effectDisplayCnt = 1;
                GameSetting.lowLighting = 1;
                GameSetting.weatherOnOff = 0;
                GameSetting.vsyncOnOff = 0;
                GameSetting.uiEffectLevel = 1;
                return;
            }
            // Level 2 raises textures, water, effects, particles, LODs and most view distances to
            // 2, shows characters (characterDisplayCnt 1), and turns low lighting off. Weather and
            // vsync stay off.
            if (GameSetting.totalSetting == 2) // 002
            {
                GameSetting.textureResolution = 2;
                GameSetting.shadowQuality = 1;
                GameSetting.waterQuality = 2;
                GameSetting.shaderQuality = 1;
                GameSetting.topographyQuality = 1;
                GameSetting.effectQuality = 2;
                GameSetting.particleQuality = 2;
                GameSetting.topographyLod = 2;
                GameSetting.objectLod = 2;
                GameSetting.characterLod = 2;
                GameSetting.characterViewDst = 1;
                GameSetting.objectViewDat = 2;
                GameSetting.backgroundViewDst = 2;
                GameSetting.grassViewDst = 2;
                GameSetting.characterDisplayCnt = 1;
                GameSetting.effectDisplayCnt = 2;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 0;
                GameSetting.vsyncOnOff = 0;
                GameSetting.uiEffectLevel = 1;
                return;
            }
            // Level 3 is the first level with weather turned on. Vsync is still off.
            if (GameSetting.totalSetting == 3) // 003
            {
                GameSetting.textureResolution = 3;
                GameSetting.shadowQuality = 2;
                GameSetting.waterQuality = 2;
                GameSetting.shaderQuality = 2;
                GameSetting.topographyQuality = 2;
                GameSetting.effectQuality = 2;
                GameSetting.particleQuality = 2;
                GameSetting.topographyLod = 3;
                GameSetting.objectLod = 3;
                GameSetting.characterLod = 3;
                GameSetting.characterViewDst = 2;
                GameSetting.objectViewDat = 3;
                GameSetting.backgroundViewDst = 2;
                GameSetting.grassViewDst = 3;
                GameSetting.characterDisplayCnt = 1;
                GameSetting.effectDisplayCnt = 2;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 1;
                GameSetting.vsyncOnOff = 0;
                GameSetting.uiEffectLevel = 1;
                return;
            }
            // Level 4 raises most values to 3 or 4, with textures, character LOD and object view
            // distance already at 4. Vsync remains off until level 5.
            if (GameSetting.totalSetting == 4) // 004
            {
                GameSetting.textureResolution = 4;
                GameSetting.shadowQuality = 3;
                GameSetting.waterQuality = 3;
                GameSetting.shaderQuality = 3;
                GameSetting.topographyQuality = 3;
                GameSetting.effectQuality = 3;
                GameSetting.particleQuality = 3;
                GameSetting.topographyLod = 3;
                GameSetting.objectLod = 3;
                GameSetting.characterLod = 4;
                GameSetting.characterViewDst = 3;
                GameSetting.objectViewDat = 4;
                GameSetting.backgroundViewDst = 3;
                GameSetting.grassViewDst = 3;
                GameSetting.characterDisplayCnt = 2;
                GameSetting.effectDisplayCnt = 3;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 1;
                GameSetting.vsyncOnOff = 0;
                GameSetting.uiEffectLevel = 1;
                return;
            }
            // Levels 5, 6 and 7 assign identical values: everything at 4, characterDisplayCnt 3,
            // weather and vsync on, and uiEffectLevel 2. Choosing 6 or 7 therefore differs from 5
            // only in the saved totalsetting number.
            if (GameSetting.totalSetting == 5) // 005
            {
                GameSetting.textureResolution = 4;
                GameSetting.shadowQuality = 4;
                GameSetting.waterQuality = 4;
                GameSetting.shaderQuality = 4;
                GameSetting.topographyQuality = 4;
                GameSetting.effectQuality = 4;
                GameSetting.particleQuality = 4;
                GameSetting.topographyLod = 4;
                GameSetting.objectLod = 4;
                GameSetting.characterLod = 4;
                GameSetting.characterViewDst = 4;
                GameSetting.objectViewDat = 4;
                GameSetting.backgroundViewDst = 4;
                GameSetting.grassViewDst = 4;
                GameSetting.characterDisplayCnt = 3;
                GameSetting.effectDisplayCnt = 4;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 1;
                GameSetting.vsyncOnOff = 1;
                GameSetting.uiEffectLevel = 2;
                return;
            }
            if (GameSetting.totalSetting == 6) // 006
            {
                GameSetting.textureResolution = 4;
                GameSetting.shadowQuality = 4;
                GameSetting.waterQuality = 4;
                GameSetting.shaderQuality = 4;
                GameSetting.topographyQuality = 4;
                GameSetting.effectQuality = 4;
                GameSetting.particleQuality = 4;
                GameSetting.topographyLod = 4;
                GameSetting.objectLod = 4;
                GameSetting.characterLod = 4;
                GameSetting.characterViewDst = 4;
                GameSetting.objectViewDat = 4;
                GameSetting.backgroundViewDst = 4;
                GameSetting.grassViewDst = 4;
                GameSetting.characterDisplayCnt = 3;
                GameSetting.effectDisplayCnt = 4;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 1;
                GameSetting.vsyncOnOff = 1;
                GameSetting.uiEffectLevel = 2;
                return;
            }
            // A totalSetting outside 1 to 7 matches no branch. It is still stored, but the
            // detailed fields keep their previous values.
            if (GameSetting.totalSetting == 7) // 007
            {
                GameSetting.textureResolution = 4;
                GameSetting.shadowQuality = 4;
                GameSetting.waterQuality = 4;
                GameSetting.shaderQuality = 4;
                GameSetting.topographyQuality = 4;
                GameSetting.effectQuality = 4;
                GameSetting.particleQuality = 4;
                GameSetting.topographyLod = 4;
                GameSetting.objectLod = 4;
                GameSetting.characterLod = 4;
                GameSetting.characterViewDst = 4;
                GameSetting.objectViewDat = 4;
                GameSetting.backgroundViewDst = 4;
                GameSetting.grassViewDst = 4;
                GameSetting.characterDisplayCnt = 3;
                GameSetting.effectDisplayCnt = 4;
                GameSetting.lowLighting = 0;
                GameSetting.weatherOnOff = 1;
                GameSetting.vsyncOnOff = 1;
                GameSetting.uiEffectLevel = 2;
                return;
            }
        }

        #endregion

        #region Звук

        /// <summary>
        /// Общая громкость
        /// </summary>
        private void AllSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Volumes are stored as ten times the slider value, rounded by Convert.ToInt32 with
            // ties to even. For example, 3.25 gives 32.5, which is stored as 32.
            GameSetting.totalVolume = Convert.ToInt32(allSoundSlider.Value * 10);
        }

        /// <summary>
        /// Громкость музыки
        /// </summary>
        private void Music_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same scaling as the master volume, for background music.
            GameSetting.bgmVolume = Convert.ToInt32(musicSlider.Value * 10);
        }

        /// <summary>
        /// Громкость звуков
        /// </summary>
        private void Sounds_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same scaling as the master volume, for sound effects.
            GameSetting.soundEffectVolume = Convert.ToInt32(soundsSlider.Value * 10);
        }

        /// <summary>
        /// Громкость окружения
        /// </summary>
        private void Surroundings_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same scaling as the master volume, for ambient sound.
            GameSetting.environmentSoundVolume = Convert.ToInt32(surroundingsSlider.Value * 10);
        }

        #endregion

        #region Кнопки

        /// <summary>
        /// Кнопка ОК
        /// </summary>
        private void ButtonSettingOK(object sender, RoutedEventArgs e)
        {
            // OK does not save anything. Only Apply writes the files, so changes made since the
            // last Apply exist only in GameSetting after the panel is hidden.
            Data.IS_SETTING_PANEL_OPEN = false;
            MainWindow.MW.CanStartGame();
            // As with the close button, the window only becomes transparent and stays available
            // for the next UpdatePosition.
            Opacity = 0;
        }

        /// <summary>
        /// Кнопка Применить
        /// </summary>
        private void ButtonSettingApply(object sender, RoutedEventArgs e)
        {
            // Rewrites both option files from the current GameSetting values, then shows a success
            // note for one second. Both files must already exist; otherwise the user gets a
            // message and neither file is touched.
            try
            {
                // If either file is missing, the method returns before writing anything, so the
                // two files are never created here, only overwritten.
                if (!File.Exists(GameSetting.graphicFileName) || !File.Exists(GameSetting.soundFileName))
                {
                    if (Data.LANGUAGES_GAME == "rus")
                    {
                        MessageDialog.Display("Ошибка", "Настройки игры можно сохранить только после первого входа в игру.", false);
                    }
                    else
                    {
                        MessageDialog.Display("Error", "Game settings can only be saved after the first login to the game.", false);
                    }
                    return;
                }

                // One settings object is shared by both writers. Because OmitXmlDeclaration is
                // true, WriteStartDocument emits no XML declaration, and Indent puts each element
                // on its own line.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true,
                    OmitXmlDeclaration = true,
                    NewLineOnAttributes = false
                };

                // первый блок
                using XmlWriter writer = XmlWriter.Create(GameSetting.graphicFileName, settings);
                // начало документа
                writer.WriteStartDocument();
                // GraphicOption
                writer.WriteStartElement("GraphicOption");
                // screensize
                writer.WriteStartElement("screensize");
                // screensize is the one element that holds two attributes. Every other element
                // stores a single attribute named value.
                writer.WriteAttributeString("screenwidth", GameSetting.screenWidth.ToString());
                writer.WriteAttributeString("screenheight", GameSetting.screenHeight.ToString());
                // screensize
                writer.WriteEndElement();
                // screenmode
                writer.WriteStartElement("screenmode");
                writer.WriteAttributeString("value", GameSetting.screenMode.ToString());
                // screenmode
                writer.WriteEndElement();
                // resolution
                writer.WriteStartElement("resolution");
                // The resolution element comes from GameSetting.resolution, which this panel never
                // edits. Like brightness, dx9 and dx11, it is written back exactly as GameSetting
                // holds it.
                writer.WriteAttributeString("value", GameSetting.resolution.ToString());
                // resolution
                writer.WriteEndElement();
                // brightness
                writer.WriteStartElement("brightness");
                writer.WriteAttributeString("value", GameSetting.brightness.ToString());
                // brightness
                writer.WriteEndElement();
                // antialiasing
                writer.WriteStartElement("antialiasing");
                writer.WriteAttributeString("value", GameSetting.antiAliasing.ToString());
                // antialiasing
                writer.WriteEndElement();
                // dx9
                writer.WriteStartElement("dx9");
                writer.WriteAttributeString("value", GameSetting.dx9.ToString());
                // dx9
                writer.WriteEndElement();
                // dx11
                writer.WriteStartElement("dx11");
                writer.WriteAttributeString("value", GameSetting.dx11.ToString());
                // dx11
                writer.WriteEndElement();
                // totalsetting
                writer.WriteStartElement("totalsetting");
                writer.WriteAttributeString("value", GameSetting.totalSetting.ToString());
                // totalsetting
                writer.WriteEndElement();
                // textureresolution
                writer.WriteStartElement("textureresolution");
                writer.WriteAttributeString("value", GameSetting.textureResolution.ToString());
                // textureresolution
                writer.WriteEndElement();
                // shadowquality
                writer.WriteStartElement("shadowquality");
                writer.WriteAttributeString("value", GameSetting.shadowQuality.ToString());
                // shadowquality
                writer.WriteEndElement();
                // waterquality
                writer.WriteStartElement("waterquality");
                writer.WriteAttributeString("value", GameSetting.waterQuality.ToString());
                // waterquality
                writer.WriteEndElement();
                // shaderquality
                writer.WriteStartElement("shaderquality");
                writer.WriteAttributeString("value", GameSetting.shaderQuality.ToString());
                // shaderquality
                writer.WriteEndElement();
                // topographyquality
                writer.WriteStartElement("topographyquality");
                writer.WriteAttributeString("value", GameSetting.topographyQuality.ToString());
                // topographyquality
                writer.WriteEndElement();
                // effectquality
                writer.WriteStartElement("effectquality");
                writer.WriteAttributeString("value", GameSetting.effectQuality.ToString());
                // effectquality
                writer.WriteEndElement();
                // particlequality
                writer.WriteStartElement("particlequality");
                writer.WriteAttributeString("value", GameSetting.particleQuality.ToString());
                // particlequality
                writer.WriteEndElement();
                // topographylod
                writer.WriteStartElement("topographylod");
                writer.WriteAttributeString("value", GameSetting.topographyLod.ToString());
                // topographylod
                writer.WriteEndElement();
                // objectlod
                writer.WriteStartElement("objectlod");
                writer.WriteAttributeString("value", GameSetting.objectLod.ToString());
                // objectlod
                writer.WriteEndElement();
                // characterlod
                writer.WriteStartElement("characterlod");
                writer.WriteAttributeString("value", GameSetting.characterLod.ToString());
                // characterlod
                writer.WriteEndElement();
                // characterviewdst
                writer.WriteStartElement("characterviewdst");
                writer.WriteAttributeString("value", GameSetting.characterViewDst.ToString());
                // characterviewdst
                writer.WriteEndElement();
                // objectviewdat
                writer.WriteStartElement("objectviewdat");
                writer.WriteAttributeString("value", GameSetting.objectViewDat.ToString());
                // objectviewdat
                writer.WriteEndElement();
                // backgroundviewdst
                writer.WriteStartElement("backgroundviewdst");
                writer.WriteAttributeString("value", GameSetting.backgroundViewDst.ToString());
                // backgroundviewdst
                writer.WriteEndElement();
                // grassviewdst
                writer.WriteStartElement("grassviewdst");
                writer.WriteAttributeString("value", GameSetting.grassViewDst.ToString());
                // grassviewdst
                writer.WriteEndElement();
                // characterdisplaycnt
                writer.WriteStartElement("characterdisplaycnt");
                writer.WriteAttributeString("value", GameSetting.characterDisplayCnt.ToString());
                // characterdisplaycnt
                writer.WriteEndElement();
                // characterdrawtype
                writer.WriteStartElement("characterdrawtype");
                // characterdrawtype, restareacharlimit, effectdisplayactor and the post-effect
                // flags that follow are not set by any control or preset here. Apply writes back
                // the values GameSetting already holds.
                writer.WriteAttributeString("value", GameSetting.characterDrawType.ToString());
                // characterdrawtype
                writer.WriteEndElement();
                // restareacharlimit
                writer.WriteStartElement("restareacharlimit");
                writer.WriteAttributeString("value", GameSetting.restareaCharLimit.ToString());
                // restareacharlimit
                writer.WriteEndElement();
                // effectdisplaycnt
                writer.WriteStartElement("effectdisplaycnt");
                writer.WriteAttributeString("value", GameSetting.effectDisplayCnt.ToString());
                // effectdisplaycnt
                writer.WriteEndElement();
                // effectdisplayactor
                writer.WriteStartElement("effectdisplayactor");
                writer.WriteAttributeString("value", GameSetting.effectDisplayActor.ToString());
                // effectdisplayactor
                writer.WriteEndElement();
                // sunshaftseffect
                writer.WriteStartElement("sunshaftseffect");
                writer.WriteAttributeString("value", GameSetting.sunShaftsEffect.ToString());
                // sunshaftseffect
                writer.WriteEndElement();
                // lowlighting
                writer.WriteStartElement("lowlighting");
                writer.WriteAttributeString("value", GameSetting.lowLighting.ToString());
                // lowlighting
                writer.WriteEndElement();
                // preuselighting
                writer.WriteStartElement("preuselighting");
                writer.WriteAttributeString("value", GameSetting.preuseLighting.ToString());
                // preuselighting
                writer.WriteEndElement();
                // lensflare
                writer.WriteStartElement("lensflare");
                writer.WriteAttributeString("value", GameSetting.lensFlare.ToString());
                // lensflare
                writer.WriteEndElement();
                // outfocusing
                writer.WriteStartElement("outfocusing");
                writer.WriteAttributeString("value", GameSetting.outFocusing.ToString());
                // outfocusing
                writer.WriteEndElement();
                // hdrbloom
                writer.WriteStartElement("hdrbloom");
                writer.WriteAttributeString("value", GameSetting.hdrBloom.ToString());
                // hdrbloom
                writer.WriteEndElement();
                // motionblur
                writer.WriteStartElement("motionblur");
                writer.WriteAttributeString("value", GameSetting.motionBlur.ToString());
                // motionblur
                writer.WriteEndElement();
                // sharpening
                writer.WriteStartElement("sharpening");
                writer.WriteAttributeString("value", GameSetting.sharpening.ToString());
                // sharpening
                writer.WriteEndElement();
                // viewdof
                writer.WriteStartElement("viewdof");
                writer.WriteAttributeString("value", GameSetting.viewDof.ToString());
                // viewdof
                writer.WriteEndElement();
                // deferredshader
                writer.WriteStartElement("deferredshader");
                writer.WriteAttributeString("value", GameSetting.deferredShader.ToString());
                // deferredshader
                writer.WriteEndElement();
                // frameonoff
                writer.WriteStartElement("frameonoff");
                writer.WriteAttributeString("value", GameSetting.frameOnOff.ToString());
                // frameonoff
                writer.WriteEndElement();
                // weatheronoff
                writer.WriteStartElement("weatheronoff");
                writer.WriteAttributeString("value", GameSetting.weatherOnOff.ToString());
                // weatheronoff
                writer.WriteEndElement();
                // vsynconoff
                writer.WriteStartElement("vsynconoff");
                writer.WriteAttributeString("value", GameSetting.vsyncOnOff.ToString());
                // vsynconoff
                writer.WriteEndElement();
                // realtimeoptimization
                writer.WriteStartElement("realtimeoptimization");
                writer.WriteAttributeString("value", GameSetting.realtimeOptimization.ToString());
                // realtimeoptimization
                writer.WriteEndElement();
                // framelimit
                writer.WriteStartElement("framelimit");
                writer.WriteAttributeString("value", GameSetting.frameLimit.ToString());
                // framelimit
                writer.WriteEndElement();
                // uieffectlevel
                writer.WriteStartElement("uieffectlevel");
                writer.WriteAttributeString("value", GameSetting.uiEffectLevel.ToString());
                // uieffectlevel
                writer.WriteEndElement();
                // lowspectionmode
                writer.WriteStartElement("lowspectionmode");
                writer.WriteAttributeString("value", GameSetting.lowSpectionMode.ToString());
                // lowspectionmode
                writer.WriteEndElement();
                // uiscaleadjust
                writer.WriteStartElement("uiscaleadjust");
                writer.WriteAttributeString("value", GameSetting.uiScaleAdjust.ToString());
                // uiscaleadjust
                writer.WriteEndElement();
                // конец документа
                writer.WriteEndDocument();
                // Closing here flushes the graphic file before the sound file is opened. If
                // writing the sound file then fails, the graphic file has already been replaced.
                writer.Close();

                // второй блок
                using XmlWriter writerSound = XmlWriter.Create(GameSetting.soundFileName, settings);
                // начало документа
                writerSound.WriteStartDocument();
                // SoundOption
                writerSound.WriteStartElement("SoundOption");
                // totalvolume
                writerSound.WriteStartElement("totalvolume");
                // The sound file's stored volumes come from the slider handlers, at ten times each
                // slider's value.
                writerSound.WriteAttributeString("value", GameSetting.totalVolume.ToString());
                // totalvolume
                writerSound.WriteEndElement();
                // bgmvolume
                writerSound.WriteStartElement("bgmvolume");
                writerSound.WriteAttributeString("value", GameSetting.bgmVolume.ToString());
                // bgmvolume
                writerSound.WriteEndElement();
                // soundeffectvolume
                writerSound.WriteStartElement("soundeffectvolume");
                writerSound.WriteAttributeString("value", GameSetting.soundEffectVolume.ToString());
                // soundeffectvolume
                writerSound.WriteEndElement();
                // environmentsoundvolume
                writerSound.WriteStartElement("environmentsoundvolume");
                writerSound.WriteAttributeString("value", GameSetting.environmentSoundVolume.ToString());
                // environmentsoundvolume
                writerSound.WriteEndElement();
                // конец документа
                writerSound.WriteEndDocument();
                // After this, both files reflect GameSetting, and the success note is shown only
                // because no earlier step threw.
                writerSound.Close();

                // The note is chosen by the same "rus" check as the rest of the panel, and
                // Timer_ClearInfo blanks it again.
                infoSetting.Content = Data.LANGUAGES_GAME == "rus" ? "Настройки успешно сохранены!" : "Settings successfully saved!";
                // Timer for info
                dispTimer?.Stop();
                dispTimer = new DispatcherTimer()
                { Interval = TimeSpan.FromMilliseconds(1000) };
                // Each Apply stops the previous timer and starts a new one-second timer, which
                // Timer_ClearInfo stops when it fires.
                dispTimer.Tick += Timer_ClearInfo;
                dispTimer.Start();
            }
            catch (Exception ex)
            {
                // A failure in either file is logged and shown in the current language. No success
                // note is set, and a note from an earlier Apply stays until its own timer fires.
                Log.WriteLog(ex.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else
                {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, because a DispatcherTimer ticks on the dispatcher that created
        /// it, so it can clear the label directly. Stopping the shared timer makes each note a
        /// one-shot.
        /// </summary>
        private void Timer_ClearInfo(object sender, EventArgs e)
        {
            dispTimer.Stop();
            infoSetting.Content = "";
        }

        #endregion
    }
}
