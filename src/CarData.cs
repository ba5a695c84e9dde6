/*
 * Loads car definitions at startup and applies them to in-game cars. A coroutine started from
 * Start reads the server address and a JSON car list from streaming assets. It then loads each
 * car's three sprites from Resources while advancing the loading bar, tunes every car's gears from
 * its stats, loads user data, the upgrade UI and the dealer, and marks the user as loaded. LoadCar
 * later copies one car's sprites, wheel positions and drive-type particles onto a GameCar and can
 * start LoadEngineSound. CData is shared by all these steps and is null while the JSON is being
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;
using Valvizo;
using System.Linq;
using Random = UnityEngine.Random;

public class CarData : MonoBehaviour
{
    /// <summary>
    /// LoadSprites replaces this whole object, first with null and then with the parsed JSON, so
    /// this initial empty instance does not survive startup.
    /// </summary>
    public Data CData = new Data();

    private void Start()
    {
        StartCoroutine(LoadSprites());
    }
    /// <summary>
    /// Runs the startup load in a fixed order: the host is set first, sprites are assigned before
    /// tuning, SetCarProperties runs before user data and upgrades are initialized, and
    /// UserData.IsLoaded is raised only at the very end.
    /// </summary>
    IEnumerator LoadSprites()
    {
        ScreenManager.Instance.PanelAssetLoad.SetActive(true);
        // From here until the JSON is parsed, CData is null, so LoadCar, RandomCar or
        // SetCarProperties called in that window would hit a null reference.
        CData = null;

        // The empty prefix keeps each request path equal to the streaming assets path, and it is
        // prepended to both requests.
        string prefix = "";
        string spath = Application.streamingAssetsPath + "/serverip.txt";
        UnityWebRequest www = UnityWebRequest.Get(prefix + spath);
        yield return www.SendWebRequest();
        // The whole text of serverip.txt becomes the network host, with no trimming or validation.
        Valvizo.Network.Host = www.downloadHandler.text;
        www.Dispose();

        string path = Application.streamingAssetsPath + "/cardata.json";
        www = UnityWebRequest.Get(prefix + path);
        yield return www.SendWebRequest();
        // Parsed Car entries keep their field defaults, such as TopSpeed 190, MaxRPM 8500 and five
        // gears, for any key the JSON omits.
        CData = JsonUtility.FromJson<Data>(www.downloadHandler.text);
        www.Dispose();

        // The bar starts at 10% and the remaining 90% is split into three sprite loads per car;
        // with 10 cars each load adds 0.9 / 30 = 0.03, ending at 1.0.
        ScreenManager.Instance.AssetLoadFill.fillAmount = 0.1f;
        float cCount = 0.9f / (CData.CarList.Count * 3);

        foreach (var car in CData.CarList)
        {
            // Sprite names come from the JSON and are looked up under Resources/Sprites; when
            // nothing is found the asset is null and the cast stores null.
            ResourceRequest request = Resources.LoadAsync<Sprite>("Sprites/" + car.SpriteBody);
            yield return request;
            car.Body = (Sprite)request.asset;

            ScreenManager.Instance.AssetLoadFill.fillAmount += cCount;

            request = Resources.LoadAsync<Sprite>("Sprites/" + car.SpriteBack);
            yield return request;
            car.Back = (Sprite)request.asset;

            ScreenManager.Instance.AssetLoadFill.fillAmount += cCount;

            request = Resources.LoadAsync<Sprite>("Sprites/" + car.SpriteTire);
            yield return request;
            car.Tire = (Sprite)request.asset;
            ScreenManager.Instance.AssetLoadFill.fillAmount += cCount;


        }
        // Tuning adds to gear values in place, so it must follow a fresh parse rather than run
        // twice on the same data.
        SetCarProperties();

        Manager.Instance._UserData.Load();
        Manager.Instance._Upgrades.InitializeUI();
        Dealer.Initialize();
        // Called with 0, so progress is not advanced here.
        UserData.User._Records.IncreaseCareerProgress(0);
        UserData.IsLoaded = true;
    }

    /// <summary>
    /// Display names for bot opponents; most entries are padded with trailing spaces, and those
    /// spaces are part of each string.
    /// </summary>
    public static List<string> BotList = new List<string>() 
    { 
        "P2R_Fan",
        "Per4m                  ",
        "Per4Media              ",
        "K20 Fan                ",
        "B18C Monster           ",
        "Killa J Swap           ",
        "Jiggy Jay              ",
        "72 Monster             ",
        "IpWorks                ",
        "Mama Topic             ",
        "Sclectro               ",
        "SkierTrump             ",
        "Mr. Red Hat            ",
        "Sowirepa               ",
        "Stalker                ",
        "Grab Em Hard           ",
        "Gasumbo                ",
        "Flashy Lena            ",
        "Girls4ever             ",
        "Wakanda Forever!       ",
        "Iron Fist Masters      ",
        "Honda Lights           ",
        "L15 Fanatic            ",
        "WheelieKing            ",
        "That Acura Dude        ",
        "tHatAcuragIrL          ",
        "VsM/RaCiNgCoM          ",
        "PowerRevRacing.com     ",
        "Power Rev Racing       ",
        "P2R                    ",
        "Mount Orin             ",
        "BravavexStudios           ",
        "Bravavex Studios          ",
        "TaruMans               ",
        "TurboTLs               ",
        "TL Type S              ",
        "SHGG Motorsports       ",
        "NipponPowerz           ",
        "MaxRPM                 ",
        "KsKRacer               ",
        "KskSpeed               ",
        "Indoor Kart            ",
        "Kart Champ 2019        ",
        "Fk8 Owner 1723         ",
        "Supras 4 Life          ",
        "Thanos Snap            ",
        "Hood Exit              ",
        "Undefeaated            ",
        "StrongTools            ",
        "Snapping ON            ",
        "SuperGT                ",
        "Fuji Speedway          ",
        "Spoon Hatch            ",
        "Mugen Triple           ",
        "Tripe Threat!          ",
        "Son Goku               ",
        "Kakarot Super          ",
        "Super Saiyian          ",
        "Future Trunks          ",
        "4evEr UpON T0pp        ",
        "Alpha Male             ",
        "SendyouPacking         ",
        "mira.yeah1             ",
        "idk Orin               ",
        "MiraYeah1              ",
        "Orin10Y                ",
        "SuperSaiyan_Mira       ",
        "SuperSaiyan/Orin       ",
        "D.B.Zracer             ",
        "1racer                 ",
        "68496futfyui           ",
        "Racer 9                ",
        "Robo Machine!          ",
        "I'm OK!                ",
        "BrEaD_CrUmB            ",
        "5.0_PoPo               ",
        "Super DAD              ",
        "dun dun dunnn          ",
        "Swipe Master           ",
        "SwipeKing!             ",
        "Hard Parking!!         ",
        "InTeRnET TRoll         ",
        "#wicked__KiCK          ",
        "WAFFLES                "
    };
    /// <summary>
    /// These are the ids picked by RandomLowLevelCar, and they are the same ids as the first seven
    /// steps of Career.CarList.
    /// </summary>
    public static string[] LowLevelCars = new string[]
    {
        "D1.5 A/T", "D1.6 E/F", "D1.6 E/G", "D1.6 A/T", "L1.5 G/K", "L1.5 Z/F", "L1.5 Z/E"
    };
    /// <summary>
    /// Shifts each car's gears by how its stats differ from the baseline of 190 top speed, 2200
    /// acceleration and 1200 mass. For example, TopSpeed 210, Acceleration 2400 and Mass 1216 give
    /// deltas of 20, 200 and 16, so every gear gains 20/5 + 16^(1/4) = 4 + 2 = 6 top speed and 200
    /// - 16 = 184 RPM power.
    /// </summary>
    public void SetCarProperties()
    {
        float delta1;
        float delta2;
        float delta3;

        foreach (Car car in CData.CarList)
        {


            delta1 = car.TopSpeed - 190;
            delta2 = car.Acceleration - 2200;
            delta3 = car.Mass - 1200;

            float speedProDelta = 0;

            // GetGears returns a new list, but its Gear items are the same objects the car holds,
            // so these edits change the car's gears permanently; only the first GearCount gears
            // are tuned.
            for (int i = 0; i < car.GetGears.Count; i++)
            {
                // The same offset is computed for every gear; the mass term adds or subtracts the
                // fourth root of its deviation, keeping the sign.
                speedProDelta = delta1 / 5f + Mathf.Pow(Mathf.Abs(delta3), 1 / 4f) * (delta3 > 0 ? 1 : -1);

                car.GetGears[i].TopSpeed += speedProDelta;
                car.GetGears[i].RPMPower += delta2 - delta3;

                // The floors keep every tuned gear at 60 top speed and 800 RPM power or above.
                // MinSpeed is not adjusted, so a gear's speed band moves only at its top.
                car.GetGears[i].TopSpeed = Mathf.Max(60, car.GetGears[i].TopSpeed);
                car.GetGears[i].RPMPower = Mathf.Max(800, car.GetGears[i].RPMPower);
            }
        }
    }

    /// <summary>
    /// Restarts the full startup coroutine, which rereads both files and all sprites and reruns
    /// tuning on freshly parsed data.
    /// </summary>
    public void Refresh()
    {
        Start();
    }


    /// <summary>
    /// Applies the car with the given Id to gameCar, falling back to the entry with Id "UpdateCar"
    /// when none matches. Sprites go to SpriteRenderers when RendererBack is set and to UI Images
    /// otherwise, and wheel offsets are scaled by tireMod. Resetting the position and loading the
    /// sound are optional.
    /// </summary>
    public void LoadCar(ref GameCar gameCar, string Id, bool DontSetPosition = false, float tireMod = 1f, bool LoadSound = false, bool userCar = false)
    {
        // The previous engine sound object is destroyed first, so switching cars does not leave
        // two sounds on one GameCar; the reference is replaced only when LoadEngineSound finishes.
        if (gameCar.EngineSound != null)
        {
            Destroy(gameCar.EngineSound.gameObject);
        }

        Car car = CData.CarList.Find(x => x.Id == Id);

        if (car == null)
        {
            Debug.Log("LoadCar: " + Id + " not found. Loading update car");
            car = CData.CarList.Find(x => x.Id == "UpdateCar");
            Debug.Log("LoadCar: UpdateCar: " + car);
        }


        if (gameCar.RendererBack != null)
        {
            gameCar.RendererBack.sprite = car.Back;
            gameCar.RendererBody.sprite = car.Body;

            gameCar.RendererTireBack.sprite = car.Tire;
            gameCar.RendererTireFront.sprite = car.Tire;
        }
        else if (gameCar.ImageBack != null)
        {
            gameCar.ImageBack.sprite = car.Back;
            gameCar.ImageBody.sprite = car.Body;

            gameCar.ImageTireBack.sprite = car.Tire;
            gameCar.ImageFireFront.sprite = car.Tire;
        }
        gameCar.CData = car;

        if (!DontSetPosition)
        {
            gameCar.SetProperPosition(0f);
        }
        // Wheels[0] is the rear wheel and Wheels[1] the front; a tireMod of 0.5 turns the default
        // (0, -1.07, 0) into (0, -0.535, 0).
        gameCar.Wheels[0].transform.localPosition = car.RearTire * tireMod;
        gameCar.Wheels[1].transform.localPosition = car.FrontTire * tireMod;

        // The coroutine runs on Manager, so the sound is attached at least a frame later, not by
        // the time LoadCar returns.
        if (LoadSound)
            Manager.Instance.StartCoroutine(LoadEngineSound(gameCar, car, false, userCar));



        // Matches particles to the drive type: RWD and FWD keep one particle on the rear or front
        // tire and remove a second one, while AWD clones the first if needed and puts one on each
        // tire. Any other Pull value leaves the particles untouched.
        if (gameCar.GasParticle.Count > 0)
        {
            switch (car.Pull)
            {
                case "RWD":
                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireBack.transform;
                    if (gameCar.GasParticle.Count > 1)
                    {
                        Destroy(gameCar.GasParticle[1].gameObject);
                        gameCar.GasParticle.RemoveAt(1);
                    }
                    break;
                case "FWD":
                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireFront.transform;
                    if (gameCar.GasParticle.Count > 1)
                    {
                        Destroy(gameCar.GasParticle[1].gameObject);
                        gameCar.GasParticle.RemoveAt(1);
                    }
                    break;
                case "AWD":
                    if (gameCar.GasParticle.Count < 2)
                        gameCar.GasParticle.Add(Instantiate(gameCar.GasParticle[0], gameCar.transform));
                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireBack.transform;
                    gameCar.GasParticle[1].GetComponent<FollowTransform>().target = gameCar.RendererTireFront.transform;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Loads the engine sound prefab named by car.Sound from Resources/EngineSounds, attaches a
    /// copy under the car and caps its RPM at the car's Limiter.
    /// </summary>
    public static IEnumerator LoadEngineSound(GameCar gameCar, Car car, bool PlayIgnition = false, bool userCar = false)
    {
        ResourceRequest request = Resources.LoadAsync<RealisticEngineSound_mobile>("EngineSounds/" + car.Sound);
        yield return request;
        gameCar.EngineSound = Instantiate((RealisticEngineSound_mobile)request.asset, gameCar.transform);
        gameCar.EngineSound.maxRPMLimit = car.Limiter;

        // Cars other than the user's play positional sound, at 0.3 of the global volume for the
        // player car and 0.05 for others; the user car gets flat sound at volume 0.
        if (!userCar)
        {
            gameCar.EngineSound.spatialBlend = 1;
            gameCar.EngineSound.masterVolume = (gameCar.IsPlayer ? 0.3f : 0.05f) * SoundManager.CurrentSoundVolume;
        }
        else
        {
            gameCar.EngineSound.spatialBlend = 0;
            gameCar.EngineSound.masterVolume = 0;
        }
        if (PlayIgnition)
        {
            AudioSource.PlayClipAtPoint(gameCar.EngineSound.IgnitionClip, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
        }
    }

    /// <summary>
    /// Integer Random.Range excludes the upper bound, and the lower bound of 1 means the first car
    /// in the list is never picked; with five cars the index runs from 1 to 4.
    /// </summary>
    public string RandomCar()
    {
        return CData.CarList[Random.Range(1, CData.CarList.Count)].Id;
    }
    /// <summary>
    /// Picks uniformly among all seven LowLevelCars ids.
    /// </summary>
    public string RandomLowLevelCar()
    {
        return LowLevelCars[Random.Range(0, LowLevelCars.Length)];
    }

    [Serializable]
    public class Data
    {
        /// <summary>
        /// Filled from cardata.json; list order matters to RandomCar, which skips index 0.
        /// </summary>
        public List<Car> CarList = new List<Car>();
    }
    [Serializable]
    public class Car
    {
        /// <summary>
        /// LoadCar matches this exactly against the requested Id.
        /// </summary>
        public string Id;
        /// <summary>
        /// These runtime sprites are filled by LoadSprites from the SpriteBack, SpriteBody and
        /// SpriteTire names, which are the only sprite data the JSON supplies.
        /// </summary>
        public Sprite Back;
        public Sprite Body;
        public Sprite Tire;
        public string SpriteBack;
        public string SpriteBody;
        public string SpriteTire;
        public UserData.Currency ToUnlock = new UserData.Currency(UserData.CurrencyTypes.Gold, 100);
        public string Sound = "";
        public float StartOffset;
        public float TopSpeed = 190;
        public float Acceleration = 2200;
        public float Mass = 1200;
        public string Pull = "FWD";
        public float MaxRPM = 8500;
        /// <summary>
        /// With the default MaxRPM of 8500, RedLine is 7500 and Limiter is (8500 + 7500) / 2 =
        /// 8000, which is always 500 below MaxRPM.
        /// </summary>
        public float RedLine { get { return MaxRPM - 1000; } }
        public float Limiter { get { return (MaxRPM + RedLine) / 2; } }
        public Vector3 FrontTire = new Vector3(0, -1.07f, 0);
        public Vector3 RearTire = new Vector3(0, -1.07f, 0);
        /// <summary>
        /// Sets how many of the six predefined gears the car uses; values above six still yield six
        /// gears, and zero or less yields none.
        /// </summary>
        public int GearCount = 5;
        /// <summary>
        /// The default six-gear table lists Index, MinSpeed, TopSpeed and RPMPower. Each car
        /// instance owns its own Gear objects, which SetCarProperties edits.
        /// </summary>
        private List<Gear> Gears = new List<Gear>()
        {
            new Gear    (1,     0,  60,     2200),
            new Gear    (2,     40, 90,     2000),
            new Gear    (3,     70, 120,    1800),
            new Gear    (4,     100, 160,   1500),
            new Gear    (5,     120, 190,   1200),
            new Gear    (6,     130, 220,   900),
        };

        public List<Gear> GetGears
        {
            get
            {
                return Gears.Take(GearCount).ToList();
            }
        }

        [Serializable]
        public class Gear
        {
            public int Index;
            public float TopSpeed;
            public float MinSpeed;
            public float RPMPower = 1f;

            public Gear(int _Index, float _MinSpeed, float _TopSpeed, float _RPMPower)
            {
                Index = _Index;
                TopSpeed = _TopSpeed;
                MinSpeed = _MinSpeed;
                RPMPower = _RPMPower;
            }

            /// <summary>
            /// Each upgrade adds a third of a unit of top speed, so 6 upgrades on a gear with 90
            /// top speed give 92.
            /// </summary>
            public float GetModifiedTopSpeed(int Upgrade)
            {
                return TopSpeed + Upgrade / 3f;
            }
            /// <summary>
            /// The root of (Gear - Index + 1) is 1 when Gear equals this gear's index and 2 when it
            /// is three higher. Each upgrade lowers the 2200 divisor by 10, so RPMPower 1800 at 0
            /// upgrades gives about 0.82.
            /// </summary>
            public float SpeedPower(int Gear, int Upgrades)
            {
                return Mathf.Sqrt(Gear - Index + 1) * (RPMPower / (2200 - (Upgrades * 10)));
            }
            /// <summary>
            /// Maps speed linearly from 3500 RPM at MinSpeed to MaxRPM at the modified top speed.
            /// For example, gear 2 (40 to 90) with MaxRPM 8500 at speed 65 gives 3500 + 25/50 *
            /// 5000 = 6000.
            /// </summary>
            public float GetRPMAtSpeed(float Speed, float MaxRPM, int Upgrades = 0)
            {
                return 3500 + (Speed - MinSpeed) / (GetModifiedTopSpeed(Upgrades) - MinSpeed) * (MaxRPM - 3500);
            }
            /// <summary>
            /// This is the inverse of GetRPMAtSpeed for the same MaxRPM and upgrades: 6000 RPM on
            /// that gear returns 65.
            /// </summary>
            public float GetSpeedAtRPM(float RPM, float MaxRPM, int Upgrades = 0)
            {
                float rpmRange = MaxRPM - 3500;
                float speedRange = GetModifiedTopSpeed(Upgrades) - MinSpeed;
                return (RPM - 3500) / rpmRange * speedRange + MinSpeed;
            }
        }
    }
}
