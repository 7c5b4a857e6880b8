/*
 * Keeps the game's graphics and sound options as static integer fields with built-in defaults, and
 * moves them between those fields and two XML files in the user's Documents folder.
 * LoadGraphicOptionXml and LoadSoundOptionXml walk their file node by node and copy the value
 * attribute of each element they recognise into the matching field, so options missing from the
 * file keep their current values. CreateConfig acts only when at least one file is missing: it
 * creates the folder chain, replaces the default screen size with the primary display's size, and
 * writes both files from the current fields. The element names it writes are the same lowercase
 * names the loaders match, so a file it creates reads back into the same values.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;

namespace Launcher
{
    class GameSetting
    {
        /// <summary>
        /// Both paths are fixed when the class is first used. The loaders read these files and
        /// CreateConfig writes them, and both sit in the UserConfig folder that CreateConfig builds
        /// level by level.
        /// </summary>
        public static readonly string soundFileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER\UserConfig\SoundOption.xml";                 // Сансс
        public static readonly string graphicFileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER\UserConfig\GraphicOption.xml";               // Графика

        public static int screenMode = 0;               // 0: 윈도우 1: 전체화면 2: 보더리스
                                                        //Screen Size 
        public static int screenWidth = 1280;
        /// <summary>
        /// 1280×720 is only a starting value. CreateConfig replaces it with the primary display
        /// size, and LoadGraphicOptionXml replaces it with the screensize element.
        /// </summary>
        public static int screenHeight = 720;
        public static int antiAliasing = 2;             // 안티에일리어싱
        public static int totalSetting = 3;             // 품질(사용자설정 0, 낮음 1, 중간 2, 높음 3, 매우높음 4)
        /// <summary>
        /// Kept separate from screenWidth and screenHeight; nothing in this class derives one from
        /// the other.
        /// </summary>
        public static int resolution = 19;              // 해상도
        public static int brightness = 50;              // 밝기
        /// <summary>
        /// dx9 and dx11 are read and written as two separate flags, and this class never adjusts
        /// one when the other changes.
        /// </summary>
        public static int dx9 = 1;                      // DX9
        public static int dx11 = 0;                     // DX11

        public static int textureResolution = 3;        // 텍스쳐해상도(0.Ultra Low, 1.Low, 2.Normal, 3.High, 4.Ultra High)
        public static int shadowQuality = 2;            // 그림자품질
        public static int waterQuality = 3;             // 물품질
        public static int shaderQuality = 2;            // 쉐이더품질
        public static int topographyQuality = 2;        // 지형품질
        public static int effectQuality = 2;            // 이펙트품질
        public static int particleQuality = 2;          // 파티클품질
        public static int topographyLod = 3;            // 지형LOD
        public static int objectLod = 3;                // 오브젝트LOD
        public static int characterLod = 3;             // 캐릭터LOD
        public static int characterViewDst = 2;         // 캐릭터 시야거리	(0.Very Near, 1.Near, 2.Normal, 3.Far, 4.Very Far)
        public static int objectViewDat = 3;            // 오브젝트 시야거리(0.Very Near, 1.Near, 2.Normal, 3.Far, 4.Very Far)
        public static int backgroundViewDst = 2;        // 가체 시야거리(0.Very Near, 1.Near, 2.Normal, 3.Far, 4.Very Far)
        public static int grassViewDst = 3;             // 잔디 시야거리(0.Very Near, 1.Near, 2.Normal, 3.Far, 4.Very Far)
        /// <summary>
        /// Stored exactly as the number found in the file; no translation into the listed counts
        /// happens in this class.
        /// </summary>
        public static int characterDisplayCnt = 1;      // 캐릭터 표시갯수(0: Unlimited, 1: 20, 2: 30, 3: 40, 4: 50)
        public static int characterDrawType = 0;        // 캐릭터 표시방식(0: 전체표시, 1: 기타인원모습 비표시, 2: 완전 비표시)
        public static int restareaCharLimit = 0;        // 휴식지내 캐릭터 제한(0: 비사용, 1: 사용)
        public static int effectDisplayCnt = 2;         // 이펙트 표시갯수(0: Unlimited, 1: 20, 2: 30, 3: 40, 4: 50)
        public static int effectDisplayActor = 0;       // 이펙트 표시방식(0: 전체표시, 1: 적군만 비표시, 2: 완전 비표시)
        public static int sunShaftsEffect = 1;          // Sunshafts(0: 사용안함, 1: 사용)
        public static int lowLighting = 0;              // Low Lighting(0: 사용안함, 1: 사용)
        public static int preuseLighting = 1;           // Preuse Lighting(0: 사용안함, 1: 사용)
        public static int lensFlare = 1;                // Lens Flare(0: 사용안함, 1: 사용)
        public static int outFocusing = 1;              // Out Focusing(0: 사용안함, 1: 사용)
        public static int hdrBloom = 20;                // HDR Bloom(0 ~ 100)
        public static int motionBlur = 25;              // Motion Blur(0 ~ 100)
        public static int sharpening = 100;             // Sharpening(0 ~ 100)
        public static int viewDof = 1;                  // 시야길이보정(0: 사용안함, 1: 사용)

        public static int deferredShader = 0;           // Deferred Shader(0: 사용안함(forward), 1: 사용(deferred), 2: AutoOption)
        public static int frameOnOff = 0;               // Frame On Off(0: 끔, 1: 켬)
        public static int weatherOnOff = 1;             // Weather On Off(0: 끔, 1: 켬)
        public static int vsyncOnOff = 0;               // Vsync On Off(0: 끔, 1: 켬)
        public static int realtimeOptimization = 0;     // Realtime Optimization(0: 켬, 1: 끔)
        public static int frameLimit = 3;               // Frame Limit(0: Unlimited, 1: 150, 2: 120, 3: 60, 4: 30)

        public static int uiEffectLevel = 2;            // UI Effect Level(0: 없음, 1: 낮음, 2: 보통, 3: 높음)
        public static int lowSpectionMode = 0;          // 저사양 모드(0: 끔, 1: 켬)
        public static int uiScaleAdjust = 0;            // UI Scale Adjust(0: 끔, 1: 켬)

        /// <summary>
        /// These defaults apply when the sound file is missing or lacks an element.
        /// LoadSoundOptionXml and CreateConfig are the only code here that reads or writes them.
        /// </summary>
        public static int totalVolume = 30;             // 볼륨(Total Volume)
        public static int bgmVolume = 30;               // 볼륨(BGM Volume)
        public static int soundEffectVolume = 30;       // 볼륨(Sound Effect Volume)
        public static int environmentSoundVolume = 30;  // 볼륨(Environment Volume)


        /// <summary>
        /// 게임 그래픽(Graphic) 설정 값을 읽어들인다.
        /// </summary>
        public static void LoadGraphicOptionXml()
        {
            // Opening the file is also inside the try, so a missing file is reported through the
            // dialog instead of being thrown to the caller.
            try {
                // On .NET Core and later, legacy code-page encodings are unavailable until this
                // provider is registered, so without it a file declaring such an encoding could
                // not be decoded.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                using XmlReader reader = XmlReader.Create(graphicFileName);

                // XML 데이터를 읽어들이면서 원하는 데이터가 있으면 처리를 진행합니다.
                while (reader.Read()) {
                    // Only nodes with attributes are examined, which skips text, whitespace and
                    // end tags. On such a node, Name is the element's tag and GetAttribute reads
                    // from it. Tags are compared case-sensitively, so <ScreenMode value="1"/>
                    // would be ignored.
                    if (reader.HasAttributes) {
                        // Each match overwrites its field, so if an element is repeated in the
                        // file, the last occurrence wins. Elements not listed in this chain are
                        // ignored.
                        if (reader.Name == "screenmode") {
                            // For <screenmode value="1"/>, the field becomes 1. A matching element
                            // without a value attribute gives null, which Convert.ToInt32 turns
                            // into 0. A non-numeric value throws and ends the whole read in the
                            // catch, leaving later elements unread.
                            screenMode = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "screensize") {
                            // screensize is the only element read through two named attributes:
                            // <screensize screenwidth="1920" screenheight="1080"/> sets 1920 and
                            // 1080.
                            screenWidth = Convert.ToInt32(reader.GetAttribute("screenwidth"));
                            screenHeight = Convert.ToInt32(reader.GetAttribute("screenheight"));
                        }
                        else if (reader.Name == "antialiasing") {
                            antiAliasing = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "totalsetting") {
                            // totalsetting is stored on its own; reading it does not change any of
                            // the individual quality fields that follow.
                            totalSetting = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "textureresolution") {
                            textureResolution = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "resolution") {
                            resolution = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "brightness") {
                            brightness = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "dx9") {
                            // Because the two flags are read independently, a file with both dx9
                            // and dx11 set to 1 leaves both fields at 1.
                            dx9 = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "dx11") {
                            dx11 = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "shadowquality") {
                            shadowQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "waterquality") {
                            waterQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "shaderquality") {
                            shaderQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "topographyquality") {
                            topographyQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "effectquality") {
                            effectQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "particlequality") {
                            particleQuality = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "topographylod") {
                            topographyLod = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "objectlod") {
                            objectLod = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "characterlod") {
                            characterLod = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "characterviewdst") {
                            characterViewDst = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "objectviewdat") {
                            objectViewDat = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "backgroundviewdst") {
                            backgroundViewDst = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "grassviewdst") {
                            grassViewDst = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "characterdisplaycnt") {
                            characterDisplayCnt = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "characterdrawtype") {
                            characterDrawType = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "restareacharlimit") {
                            restareaCharLimit = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "effectdisplaycnt") {
                            effectDisplayCnt = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "effectdisplayactor") {
                            effectDisplayActor = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "sunshaftseffect") {
                            sunShaftsEffect = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "lowlighting") {
                            lowLighting = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "preuselighting") {
                            preuseLighting = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "lensflare") {
                            lensFlare = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "outfocusing") {
                            outFocusing = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "hdrbloom") {
                            // Stored as read, with no clamping: a value of 150 is kept even though
                            // the field's comment gives 0 to 100. The same applies to motionblur
                            // and sharpening.
                            hdrBloom = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "motionblur") {
                            motionBlur = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "sharpening") {
                            sharpening = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "viewdof") {
                            viewDof = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "deferredshader") {
                            // Every integer passes through unchanged, including 2; the loader does
                            // not resolve it into 0 or 1.
                            deferredShader = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "frameonoff") {
                            frameOnOff = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "weatheronoff") {
                            weatherOnOff = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "vsynconoff") {
                            vsyncOnOff = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "realtimeoptimization") {
                            realtimeOptimization = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "framelimit") {
                            frameLimit = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "uieffectlevel") {
                            uiEffectLevel = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "lowspectionmode") {
                            lowSpectionMode = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "uiscaleadjust") {
                            // This is the last graphic element in the chain. The GraphicOption
                            // root written by CreateConfig has no attributes, so it never reaches
                            // this chain.
                            uiScaleAdjust = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                    }
                }

                // Releases the file as soon as reading ends; the using declaration above disposes
                // the reader again when the try block exits.
                reader.Dispose();
            } catch (Exception e) {
                // A missing file or folder, malformed XML or a bad number all land here. The error
                // is logged and shown; fields already read keep their new values and the rest keep
                // what they had before.
                Log.WriteLog(e.ToString());

                if (Data.LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", e.Message, false);
                }
                else {
                    MessageDialog.Display("Error", e.Message, false);
                }
            }
        }

        /// <summary>
        /// 음량(Volume) 설정 값을 읽어들인다.
        /// </summary>
        public static void LoadSoundOptionXml()
        {
            try {
                // Same reader pattern as the graphic loader, limited to the four volume elements;
                // anything else in the sound file is ignored.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                using XmlReader reader = XmlReader.Create(soundFileName);

                // XML 데이터를 읽어들이면서 원하는 데이터가 있으면 처리를 진행합니다.
                while (reader.Read()) {
                    if (reader.HasAttributes) {
                        if (reader.Name == "totalvolume") {
                            // Volumes are stored with no range check, and an absent value
                            // attribute again yields 0.
                            totalVolume = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "bgmvolume") {
                            bgmVolume = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "soundeffectvolume") {
                            soundEffectVolume = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                        else if (reader.Name == "environmentsoundvolume") {
                            environmentSoundVolume = Convert.ToInt32(reader.GetAttribute("value"));
                        }
                    }
                }

                reader.Dispose();
                return;
            } catch (Exception e) {
                // On failure, volumes set by earlier elements keep their new values and the
                // remaining ones keep their previous values.
                Log.WriteLog(e.ToString());

                if (Data.LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", e.Message, false);
                }
                else {
                    MessageDialog.Display("Error", e.Message, false);
                }
            }
        }

        /// <summary>
        /// Writes whatever the static fields hold at the moment of the call, except the screen
        /// size, which it takes from the display. If a loader ran first, loaded values are written;
        /// otherwise the defaults are.
        /// </summary>
        public static void CreateConfig()
        {
            try {
                // Returns at once when both files exist, so existing files are never replaced. If
                // only one is missing, both are rewritten: for example, with the graphic file
                // present and the sound file deleted, the graphic file is overwritten too, and the
                // display size replaces its stored screen size.
                if (File.Exists(GameSetting.graphicFileName) && File.Exists(GameSetting.soundFileName)) {
                    return;
                }

                //게임 설정(*.xml) 파일 경로를 생성한다.
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS") == false) {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS");
                }
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER") == false) {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER");
                }
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER\UserConfig") == false) {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER\UserConfig");
                }

                // WPF reports the primary screen in device-independent units, and Convert.ToInt32
                // rounds the double. A 1920×1080 display at 100% scaling gives 1920 and 1080,
                // while at 150% it gives 1280 and 720. These values also stay in the static fields
                // after the call.
                GameSetting.screenWidth = Convert.ToInt32(SystemParameters.PrimaryScreenWidth);
                GameSetting.screenHeight = Convert.ToInt32(SystemParameters.PrimaryScreenHeight);

                // Produces indented output with no XML declaration, each element's attribute on
                // the same line, so every option takes one line of the file. The same settings
                // object is reused for the sound file.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                settings.NewLineOnAttributes = false;

                using XmlWriter writerGraphic = XmlWriter.Create(graphicFileName, settings);
                // Because OmitXmlDeclaration is set, this writes no declaration line.
                writerGraphic.WriteStartDocument();
                // The loaders never check this root name; only the child element names matter to
                // them.
                writerGraphic.WriteStartElement("GraphicOption");
                {
                    // The one element with two named attributes instead of value, matching what
                    // LoadGraphicOptionXml reads.
                    writerGraphic.WriteStartElement("screensize");
                    writerGraphic.WriteAttributeString("screenwidth", GameSetting.screenWidth.ToString());
                    writerGraphic.WriteAttributeString("screenheight", GameSetting.screenHeight.ToString());
                    writerGraphic.WriteEndElement();

                    // Every other option is an empty element with a single value attribute; with
                    // the defaults, this line produces <screenmode value="0" />.
                    writerGraphic.WriteStartElement("screenmode"); writerGraphic.WriteAttributeString("value", screenMode.ToString()); writerGraphic.WriteEndElement();

                    writerGraphic.WriteStartElement("resolution"); writerGraphic.WriteAttributeString("value", resolution.ToString()); writerGraphic.WriteEndElement();

                    writerGraphic.WriteStartElement("brightness"); writerGraphic.WriteAttributeString("value", brightness.ToString()); writerGraphic.WriteEndElement();

                    writerGraphic.WriteStartElement("antialiasing"); writerGraphic.WriteAttributeString("value", antiAliasing.ToString()); writerGraphic.WriteEndElement();

                    writerGraphic.WriteStartElement("dx9"); writerGraphic.WriteAttributeString("value", dx9.ToString()); writerGraphic.WriteEndElement();

                    writerGraphic.WriteStartElement("dx11"); writerGraphic.WriteAttributeString("value", dx11.ToString()); writerGraphic.WriteEndElement();

                    // The order here differs from the loader's if-chain, which does no harm
                    // because the loader matches every node by name, not by position.
                    writerGraphic.WriteStartElement("totalsetting"); writerGraphic.WriteAttributeString("value", totalSetting.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("textureresolution"); writerGraphic.WriteAttributeString("value", textureResolution.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("shadowquality"); writerGraphic.WriteAttributeString("value", shadowQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("waterquality"); writerGraphic.WriteAttributeString("value", waterQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("shaderquality"); writerGraphic.WriteAttributeString("value", shaderQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("topographyquality"); writerGraphic.WriteAttributeString("value", topographyQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("effectquality"); writerGraphic.WriteAttributeString("value", effectQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("particlequality"); writerGraphic.WriteAttributeString("value", particleQuality.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("topographylod"); writerGraphic.WriteAttributeString("value", topographyLod.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("objectlod"); writerGraphic.WriteAttributeString("value", objectLod.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("characterlod"); writerGraphic.WriteAttributeString("value", characterLod.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("characterviewdst"); writerGraphic.WriteAttributeString("value", characterViewDst.ToString()); writerGraphic.WriteEndElement();
                    // Written with the objectviewdat spelling the loader matches; renaming only
                    // one side would make the loader skip this option.
                    writerGraphic.WriteStartElement("objectviewdat"); writerGraphic.WriteAttributeString("value", objectViewDat.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("backgroundviewdst"); writerGraphic.WriteAttributeString("value", backgroundViewDst.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("grassviewdst"); writerGraphic.WriteAttributeString("value", grassViewDst.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("characterdisplaycnt"); writerGraphic.WriteAttributeString("value", characterDisplayCnt.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("characterdrawtype"); writerGraphic.WriteAttributeString("value", characterDrawType.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("restareacharlimit"); writerGraphic.WriteAttributeString("value", restareaCharLimit.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("effectdisplaycnt"); writerGraphic.WriteAttributeString("value", effectDisplayCnt.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("effectdisplayactor"); writerGraphic.WriteAttributeString("value", effectDisplayActor.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("sunshaftseffect"); writerGraphic.WriteAttributeString("value", sunShaftsEffect.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("lowlighting"); writerGraphic.WriteAttributeString("value", lowLighting.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("preuselighting"); writerGraphic.WriteAttributeString("value", preuseLighting.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("lensflare"); writerGraphic.WriteAttributeString("value", lensFlare.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("outfocusing"); writerGraphic.WriteAttributeString("value", outFocusing.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("hdrbloom"); writerGraphic.WriteAttributeString("value", hdrBloom.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("motionblur"); writerGraphic.WriteAttributeString("value", motionBlur.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("sharpening"); writerGraphic.WriteAttributeString("value", sharpening.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("viewdof"); writerGraphic.WriteAttributeString("value", viewDof.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("deferredshader"); writerGraphic.WriteAttributeString("value", deferredShader.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("frameonoff"); writerGraphic.WriteAttributeString("value", frameOnOff.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("weatheronoff"); writerGraphic.WriteAttributeString("value", weatherOnOff.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("vsynconoff"); writerGraphic.WriteAttributeString("value", vsyncOnOff.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("realtimeoptimization"); writerGraphic.WriteAttributeString("value", realtimeOptimization.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("framelimit"); writerGraphic.WriteAttributeString("value", frameLimit.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("uieffectlevel"); writerGraphic.WriteAttributeString("value", uiEffectLevel.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("lowspectionmode"); writerGraphic.WriteAttributeString("value", lowSpectionMode.ToString()); writerGraphic.WriteEndElement();
                    writerGraphic.WriteStartElement("uiscaleadjust"); writerGraphic.WriteAttributeString("value", uiScaleAdjust.ToString()); writerGraphic.WriteEndElement();
                }
                // WriteEndDocument closes the still-open GraphicOption element, and Close flushes
                // and releases the file before the sound file is started.
                writerGraphic.WriteEndDocument();
                writerGraphic.Close();


                using XmlWriter writerSound = XmlWriter.Create(soundFileName, settings);
                writerSound.WriteStartDocument();
                // The root name SoundOption is likewise never checked by the loader.
                writerSound.WriteStartElement("SoundOption");
                {
                    // With the defaults, each volume is written as, for example, <totalvolume
                    // value="30" />.
                    writerSound.WriteStartElement("totalvolume"); writerSound.WriteAttributeString("value", totalVolume.ToString()); writerSound.WriteEndElement();
                    writerSound.WriteStartElement("bgmvolume"); writerSound.WriteAttributeString("value", bgmVolume.ToString()); writerSound.WriteEndElement();
                    writerSound.WriteStartElement("soundeffectvolume"); writerSound.WriteAttributeString("value", soundEffectVolume.ToString()); writerSound.WriteEndElement();
                    writerSound.WriteStartElement("environmentsoundvolume"); writerSound.WriteAttributeString("value", environmentSoundVolume.ToString()); writerSound.WriteEndElement();
                }
                writerSound.WriteEndDocument();
                // Only after this close succeeds are both files present, which makes the early
                // return at the top take effect on the next call.
                writerSound.Close();
            } catch (Exception e) {
                // If an error occurs after the graphic file is closed, the sound file may be
                // absent, and the next call rewrites both because the existence check at the top
                // fails again.
                Log.WriteLog(e.ToString());

                if (Data.LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", e.Message, false);
                }
                else {
                    MessageDialog.Display("Error", e.Message, false);
                }
            }
        }//CreateConfig()


    }//class GameSetting
}
