/*
 * Runs the gauge customization panel and drives the in-race gauge readouts. Start wires each buy
 * or select button to the same purchase logic. That logic checks the Diamond balance and records
 * ownership and selection in the static GData record. It then charges the price and calls
 * UpdatePanel, or opens the gem shop when the player has too few gems. After that, Start loads
 * GData from PlayerPrefs and draws the panel. UpdatePanel copies GData onto texts, sprites, lock
 * panels and cost/current markers, then writes GData back to PlayerPrefs, and Update animates the
 * speed, voltage and boost readouts each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UserData;
using Random = UnityEngine.Random;

public class Gauges : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of ColorType, so slot 0 is Black and slot 3 is Red; UpdatePanel
    /// uses it to tint the volt, speed and gear texts.
    /// </summary>
    [SerializeField]
    private Color[] Colors = new Color[4];

    /// <summary>
    /// Chosen by the integer value of CurrentBoost.
    /// </summary>
    [SerializeField]
    private Sprite[] BoostImages = new Sprite[4];

    /// <summary>
    /// Chosen by the integer value of CurrentRPM for every image in ImageRPM.
    /// </summary>
    [SerializeField]
    private Sprite[] RPMImages = new Sprite[3];

    /// <summary>
    /// Serializable so JsonUtility can store it in PlayerPrefs under the key GData. Each Current
    /// field holds the selected option and each list holds what has been bought. RPM and speed
    /// colours declare Black as owned by default, while speed units, volt and boost start empty,
    /// which keeps those features locked or hidden in UpdatePanel.
    /// </summary>
    [System.Serializable]
    public class User
    {
        public ColorType CurrentRPM;
        public SpeedType CurrentSpeed;
        public ColorType CurrentSpeedColor;
        public ColorType CurrentVolt;
        public ColorType CurrentBoost;

        public List<ColorType> RPMProducts = new List<ColorType>() { ColorType.Black };
        public List<SpeedType> SpeedProducts = new List<SpeedType>() { };
        public List<ColorType> SpeedColors = new List<ColorType>() { ColorType.Black };

        public List<ColorType> VoltProducts = new List<ColorType>() { };
        public List<ColorType> BoostProducts = new List<ColorType>() { };
    }

    public enum SpeedType
    {
        None,
        MPH,
        KMH
    }

    public enum ColorType
    {
        Black,
        Blue,
        White,
        Red
    }

    /// <summary>
    /// Shared by every Gauges instance. The button handlers read it only when clicked, after Start
    /// has assigned it.
    /// </summary>
    private static User GData;

    /// <summary>
    /// Toggled through Visibility.Open in UpdatePanel: one of each locked/unlocked pair is open,
    /// depending on whether the matching product list is empty.
    /// </summary>
    public Visibility VoltUnlocked;
    public Visibility BoostUnlocked;
    public Visibility VoltLocked;
    public Visibility BoostLocked;

    /// <summary>
    /// Each holder's children are colour buttons. A child's sibling index is both its ColorType
    /// value and its index into the matching price array, and each child needs cost and current
    /// children.
    /// </summary>
    public Transform Color_GaugeHolder;
    public Transform Color_SpeedHolder;
    public Transform Color_VoltsHolder;
    public Transform Color_BoostHolder;

    public Button UnlockMPH;
    public Button UnlockKMH;

    public Text TextVolt;
    public Text[] TextSpeed;

    public Image ImageBoost;

    public Image[] ImageRPM;
    public Text[] GearText;


    public ScrollSnap Snapper;

    /// <summary>
    /// Listeners are registered first and GData is loaded last. This works because the handlers
    /// touch GData only when clicked, but the final UpdatePanel needs GData already loaded.
    /// </summary>
    private void Start() {
        // Volt unlock: 15 gems buys the feature by granting Black. UpdatePanel then shows the volt
        // readout and swaps the locked panel for the unlocked one.
        VoltLocked.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
            Debug.Log("gems:" + gems);

            if (gems >= 15) {
                GData.VoltProducts.Add(ColorType.Black);

                UserData.User.AddCurrency(CurrencyTypes.Diamond, -15);
                UpdatePanel();
                PlaySound();
            }
            else
                ScreenManager.Instance.OpenShop("gems");
        });

        // Boost unlock follows the same flow at 30 gems.
        BoostLocked.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
            Debug.Log("gems:" + gems);

            if (gems >= 30) {
                GData.BoostProducts.Add(ColorType.Black);

                UserData.User.AddCurrency(CurrencyTypes.Diamond, -30);
                UpdatePanel();
                PlaySound();
            }
            else
                ScreenManager.Instance.OpenShop("gems");
        });

        // A unit already owned is selected at no charge; otherwise 25 gems buys and selects it,
        // and too few gems opens the gem shop.
        UnlockKMH.onClick.AddListener(() =>
        {
            int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
            Debug.Log("gems:" + gems);

            if (GData.SpeedProducts.Contains(SpeedType.KMH))
            {
                GData.CurrentSpeed = SpeedType.KMH;
                UpdatePanel();
            }
            else
            {
                if (gems >= 25) {
                    if (!GData.SpeedProducts.Contains(SpeedType.KMH))
                        GData.SpeedProducts.Add(SpeedType.KMH);

                    UserData.User.AddCurrency(CurrencyTypes.Diamond, -25);
                    GData.CurrentSpeed = SpeedType.KMH;
                    UpdatePanel();
                    PlaySound();
                }
                else
                    ScreenManager.Instance.OpenShop("gems");
            }
        });

        // Same flow as the KMH button, for MPH.
        UnlockMPH.onClick.AddListener(() =>
        {
            int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
            Debug.Log("gems:" + gems);

            if (GData.SpeedProducts.Contains(SpeedType.MPH))
            {
                GData.CurrentSpeed = SpeedType.MPH;
                UpdatePanel();
            }
            else
            {
                if (gems >= 25)
                {
                    if (!GData.SpeedProducts.Contains(SpeedType.MPH))
                        GData.SpeedProducts.Add(SpeedType.MPH);

                    UserData.User.AddCurrency(CurrencyTypes.Diamond, -25);
                    GData.CurrentSpeed = SpeedType.MPH;

                    UpdatePanel();
                    PlaySound();
                }
                else
                    ScreenManager.Instance.OpenShop("gems");
            }
        });



        // Child i of a holder uses price[i]; for example, gauge child 1 costs 10 gems and selects
        // ColorType.Blue.
        for (int i = 0; i < Color_GaugeHolder.childCount; i++)
        {
            var item = Color_GaugeHolder.GetChild(i);
            int price = gaugePrices[i];

            // The cost label is found even when inactive, because UpdatePanel hides the cost on
            // owned items.
            item.Find("cost").GetComponentInChildren<Text>(true).text = "x" + price;

            // Copied on each iteration because a lambda that captured the for-loop variable i
            // would see its final value after the loop ends.
            int colorIndex = i;
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
                Debug.Log("gems:" + gems);

                // Owned colours are reselected without charge; on a default record Black is owned,
                // so child 0 is simply selected.
                if (GData.RPMProducts.Contains((ColorType)colorIndex))
                {
                    GData.CurrentRPM = (ColorType)colorIndex;
                    UpdatePanel();
                }
                else
                {
                    // With enough gems, the colour is added, the price deducted, and the selection
                    // made and saved through UpdatePanel; with too few gems the gem shop opens
                    // instead.
                    if (gems >= price)
                    {
                        if (!GData.RPMProducts.Contains((ColorType)colorIndex))
                            GData.RPMProducts.Add((ColorType)colorIndex);

                        UserData.User.AddCurrency(CurrencyTypes.Diamond, -price);
                        GData.CurrentRPM = (ColorType)colorIndex;
                        UpdatePanel();
                        PlaySound();
                    }
                    else
                        ScreenManager.Instance.OpenShop("gems");
                }
            });
        }


        // Boost colours follow the gauge pattern with boostPrices; child 0 is Black, which the
        // boost unlock button already grants.
        for (int i = 0; i < Color_BoostHolder.childCount; i++)
        {
            var item = Color_BoostHolder.GetChild(i);
            int price = boostPrices[i];

            item.Find("cost").GetComponentInChildren<Text>(true).text = "x" + price;

            int colorIndex = i;
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
                Debug.Log("gems:" + gems);

                if (GData.BoostProducts.Contains((ColorType)colorIndex))
                {
                    GData.CurrentBoost = (ColorType)colorIndex;
                    UpdatePanel();
                }
                else
                {
                    if (gems >= price)
                    {
                        if (!GData.BoostProducts.Contains((ColorType)colorIndex))
                            GData.BoostProducts.Add((ColorType)colorIndex);

                        UserData.User.AddCurrency(CurrencyTypes.Diamond, -price);
                        GData.CurrentBoost = (ColorType)colorIndex;
                        UpdatePanel();
                        PlaySound();
                    }
                    else
                        ScreenManager.Instance.OpenShop("gems");
                }
            });
        }



        // Volt colours follow the same pattern with voltPrices.
        for (int i = 0; i < Color_VoltsHolder.childCount; i++)
        {
            var item = Color_VoltsHolder.GetChild(i);
            int price = voltPrices[i];

            item.Find("cost").GetComponentInChildren<Text>(true).text = "x" + price;

            int colorIndex = i;
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
                Debug.Log("gems:" + gems);

                if (GData.VoltProducts.Contains((ColorType)colorIndex))
                {
                    GData.CurrentVolt = (ColorType)colorIndex;
                    UpdatePanel();
                }
                else
                {
                    if (gems >= price)
                    {
                        if (!GData.VoltProducts.Contains((ColorType)colorIndex))
                            GData.VoltProducts.Add((ColorType)colorIndex);

                        UserData.User.AddCurrency(CurrencyTypes.Diamond, -price);
                        GData.CurrentVolt = (ColorType)colorIndex;
                        UpdatePanel();
                        PlaySound();
                    }
                    else
                        ScreenManager.Instance.OpenShop("gems");
                }
            });
        }

        // Speed text colours follow the same pattern with speedPrices, checked against
        // SpeedColors.
        for (int i = 0; i < Color_SpeedHolder.childCount; i++)
        {
            var item = Color_SpeedHolder.GetChild(i);
            int price = speedPrices[i];

            item.Find("cost").GetComponentInChildren<Text>(true).text = "x" + price;

            int colorIndex = i;
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                int gems = UserData.User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount;
                Debug.Log("gems:" + gems);

                if (GData.SpeedColors.Contains((ColorType)colorIndex))
                {
                    Debug.Log("Already have, selecting...");

                    GData.CurrentSpeedColor = (ColorType)colorIndex;
                    UpdatePanel();
                }
                else
                {
                    if (gems >= price)
                    {
                        if (!GData.SpeedColors.Contains((ColorType)colorIndex))
                            GData.SpeedColors.Add((ColorType)colorIndex);
                        
                        UserData.User.AddCurrency(CurrencyTypes.Diamond, -price);
                        GData.CurrentSpeedColor = (ColorType)colorIndex;
                        UpdatePanel();
                        PlaySound();
                    }
                    else
                        ScreenManager.Instance.OpenShop("gems");
                }
            });
        }




        // Falls back to an empty JSON object when nothing has been stored yet.
        GData = JsonUtility.FromJson<User>(PlayerPrefs.GetString("GData", "{ }"));

        // UpdatePanel reads GData, so it runs only after the load above.
        Snapper.Initiliaze();
        UpdatePanel();
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so one of InstallPart clips 0 to 2
    /// plays at the main camera's position.
    /// </summary>
    void PlaySound()
    {
        AudioSource.PlayClipAtPoint(SoundManager.Instance.InstallPart[Random.Range(0, 3)], Camera.main.transform.position, SoundManager.CurrentSoundVolume);
    }

    /// <summary>
    /// Copies GData onto the UI and then saves it. Every purchase and selection path ends here, so
    /// this is also where changes are persisted.
    /// </summary>
    public void UpdatePanel()
    {
        // Enum values index Colors and the sprite arrays directly; for example, CurrentVolt Red
        // (3) tints the text with Colors[3].
        TextVolt.gameObject.SetActive(GData.VoltProducts.Count > 0);
        TextVolt.color = Colors[(int)GData.CurrentVolt];
        // All speed labels get the unit name here. Update overwrites TextSpeed[0] with the numeric
        // speed each frame, so only the other labels keep showing the unit.
        foreach (var t in TextSpeed)
        {
            t.gameObject.SetActive(GData.SpeedProducts.Count > 0);
            t.text = GData.CurrentSpeed.ToString();
            t.color = Colors[(int)GData.CurrentSpeedColor];
        }

        // The current marker sits on whichever unit is selected; with CurrentSpeed None, neither
        // marker shows.
        UnlockMPH.transform.Find("current").gameObject.SetActive(GData.CurrentSpeed == SpeedType.MPH);
        UnlockKMH.transform.Find("current").gameObject.SetActive(GData.CurrentSpeed == SpeedType.KMH);

        // The boost image's parent stays hidden until a boost product is owned.
        ImageBoost.transform.parent.gameObject.SetActive(GData.BoostProducts.Count > 0);
        ImageBoost.sprite = BoostImages[(int)GData.CurrentBoost];
        foreach (var i in ImageRPM)
        {
            i.sprite = RPMImages[(int)GData.CurrentRPM];
        }

        // Gear labels share the RPM colour choice.
        foreach (var t in GearText)
        {
            t.color = Colors[(int)GData.CurrentRPM];
        }

        VoltLocked.Open(GData.VoltProducts.Count == 0);
        BoostLocked.Open(GData.BoostProducts.Count == 0);
        VoltUnlocked.Open(GData.VoltProducts.Count > 0);
        BoostUnlocked.Open(GData.BoostProducts.Count > 0);


        // Speed colours can't be picked until a unit has been bought.
        Color_SpeedHolder.gameObject.SetActive(GData.SpeedProducts.Count > 0);
        // Cost tags show only for units not yet owned, since FindIndex returns -1 when the unit is
        // absent.
        UnlockMPH.transform.Find("cost").gameObject.SetActive(GData.SpeedProducts.FindIndex(x => x == SpeedType.MPH) == -1);
        UnlockKMH.transform.Find("cost").gameObject.SetActive(GData.SpeedProducts.FindIndex(x => x == SpeedType.KMH) == -1);


        // Cost tags are hidden for owned colours, matched by treating the child index as a
        // ColorType.
        for (int i = 0; i < Color_BoostHolder.childCount; i++)
            Color_BoostHolder.GetChild(i).Find("cost").gameObject.SetActive(!GData.BoostProducts.Contains((ColorType)i));

        for (int i = 0; i < Color_SpeedHolder.childCount; i++)
            Color_SpeedHolder.GetChild(i).Find("cost").gameObject.SetActive(!GData.SpeedColors.Contains((ColorType)i));

        for (int i = 0; i < Color_VoltsHolder.childCount; i++)
            Color_VoltsHolder.GetChild(i).Find("cost").gameObject.SetActive(!GData.VoltProducts.Contains((ColorType)i));

        for (int i = 0; i < Color_GaugeHolder.childCount; i++)
            Color_GaugeHolder.GetChild(i).Find("cost").gameObject.SetActive(!GData.RPMProducts.Contains((ColorType)i));


        // The current marker shows on the child whose index equals the selected ColorType.
        for (int i = 0; i < Color_SpeedHolder.childCount; i++)
            Color_SpeedHolder.GetChild(i).Find("current").gameObject.SetActive((int)GData.CurrentSpeedColor == i);

        for (int i = 0; i < Color_GaugeHolder.childCount; i++)
            Color_GaugeHolder.GetChild(i).Find("current").gameObject.SetActive((int)GData.CurrentRPM == i);

        for (int i = 0; i < Color_VoltsHolder.childCount; i++)
            Color_VoltsHolder.GetChild(i).Find("current").gameObject.SetActive((int)GData.CurrentVolt == i);

        for (int i = 0; i < Color_BoostHolder.childCount; i++)
            Color_BoostHolder.GetChild(i).Find("current").gameObject.SetActive((int)GData.CurrentBoost == i);


        // Persists the whole record, so the next Start restores ownership and selections.
        PlayerPrefs.SetString("GData", JsonUtility.ToJson(GData));
    }

    /// <summary>
    /// Gem price for each holder child index; index 0 is free.
    /// </summary>
    private int[] gaugePrices = new int[] { 0, 10, 15 };
    private int[] speedPrices = new int[] { 0, 20, 25, 20 };
    private int[] boostPrices = new int[] { 0, 25, 25, 30 };
    private int[] voltPrices = new int[] { 0, 10, 10, 10 };

    /// <summary>
    /// Static, so its eased angle is shared across instances and carried from frame to frame.
    /// </summary>
    public static float boostRotation;
    /// <summary>
    /// The time after which the volt text may change again.
    /// </summary>
    float nextVolt;

    /// <summary>
    /// Boost reading for each turbo level, indexed by level minus one.
    /// </summary>
    private int[] BoostTurbo = new int[] { 0, 12, 16, 22, 28, 32, 40 };
    [SerializeField] private RectTransform boostArrow;

    private void Update()
    {
        // Outside a started race, the arrow eases back to zero and the readouts show fixed idle
        // values: 136v, and 20 scaled by the unit, which gives 12 in MPH and 20 otherwise.
        if (Manager.CurrentGameStatus != Manager.GameStatus.Started)
        {
            boostArrow.rotation = Quaternion.Slerp(boostArrow.rotation, Quaternion.Euler(0f, 0f, 0), Time.deltaTime * 50f);

            TextVolt.text = "136v";
            TextSpeed[0].text = (20f * (GData.CurrentSpeed == SpeedType.MPH ? 0.6f : 1f)).ToString();
            return;
        }

        // Limits the volt flicker to one new value every 0.2 seconds.
        if (nextVolt < Time.time)
        {
            nextVolt = Time.time + 0.2f;
            // A random value from 13.8 to 14.2, rounded to one decimal. A whole result such as 14
            // prints as two characters, so .0 is appended to give 14.0v, while 13.9 prints as
            // 13.9v.
            double d = System.Math.Round((Random.Range(13.8f, 14.2f)), 1);
            TextVolt.text = d + (d.ToString().Length == 2 ? ".0":"") + "v";
        }
        // Uses the speed of the car at index 1, multiplied by 0.6 in MPH mode; for example, 100
        // becomes 60, and KMH or None leaves it at 100.
        TextSpeed[0].text = Mathf.RoundToInt(Manager.Instance.Cars[1].speed *
                                             (GData.CurrentSpeed == SpeedType.MPH ? 0.6f : 1f)).ToString();
            

        // Turbo level from that car's upgrade data, shifted to a zero-based index into BoostTurbo.
        var level = Manager.Instance.Cars[1].UData.GetLevel(Car.Item.ItemType.Turbo) - 1;
        // The target angle is the reading times -3.225 degrees; for example, level 3 gives index
        // 2, a reading of 16 and an angle of -51.6. The value is eased here, then the arrow is
        // slerped toward it, so the needle lags smoothly.
        boostRotation = Mathf.Lerp(boostRotation, -BoostTurbo[level] * 3.225f, Time.deltaTime * 2f);
        boostArrow.rotation = Quaternion.Slerp(boostArrow.rotation,Quaternion.Euler(0f, 0f, boostRotation), Time.deltaTime * 5f);
    }
}
