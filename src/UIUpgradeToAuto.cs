/*
 * Shows the car upgrade list, hides list children that are off screen, and buys upgrade levels.
 * RendererExtensions counts how many of a RectTransform's four world corners fall inside a rect,
 * and UIContentHide uses that test on a timer to switch off items outside the screen. Upgrades
 * clones a template row under Holder once per entry of its fixed table, fills in icon, name and
 * currency badge, and then reads the current car's item levels from UserData to show fill and next
 * cost. UpgradeItem uses the ScrollSnap index as the row index, so the table order, the Holder
 * rows and the car's Items array must stay in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public static class RendererExtensions
{
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, ref Rect screenBounds)
    {
        // Rect.Contains on a Vector3 tests only x and y, so corners are compared as world
        // positions against a rect of screen pixel size, which lines up when world units equal
        // pixels as on a screen-space overlay canvas.
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        int visibleCorners = 0;
        for (int i = 0; i < corners.Length; ++i)
        {
            if (screenBounds.Contains(corners[i]))
            {
                ++visibleCorners;
            }
        }
        return visibleCorners;
    }
    public static bool IsFullyVisibleFrom(this RectTransform rectTransform,ref  Rect screenBounds)
    {
        return CountCornersVisibleFrom(rectTransform, ref screenBounds) == 4; // True if all 4 corners are visible
    }
    public static bool IsVisibleFrom(this RectTransform rectTransform,ref  Rect screenBounds)
    {
        return CountCornersVisibleFrom(rectTransform, ref screenBounds) > 0; // True if any corners are visible
    }
}

public class UIContentHide : MonoBehaviour
{
    Coroutine coroutine;

    [SerializeField] RectTransform content;


    /// <summary>
    /// With the layout group and size fitter off, switching a child inactive no longer makes the
    /// grid reposition its siblings or resize the content, so items keep the spots that visibility
    /// is tested against.
    /// </summary>
    void Start()
    {
        GetComponent<GridLayoutGroup>().enabled = false;
        GetComponent<ContentSizeFitter>().enabled = false;
    }

    void OnEnable()
    {
        // Restarted on each enable and stopped in OnDisable, so only one culling loop runs per
        // enabled period.
        coroutine = StartCoroutine(Fixer());
    }

    private void OnDisable()
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
    }

    IEnumerator Fixer()
    {
        // Waits about five frames at the current frame time before the first visibility pass.
        yield return new WaitForSeconds(Time.deltaTime * 5);

        while (true)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
            foreach (RectTransform item in content)
            {
                // A child stays active if at least one corner is on screen; e.g. an item half
                // scrolled past the left edge keeps its right corners inside and stays visible.
                item.gameObject.SetActive(item.IsVisibleFrom(ref rect));
            }

            yield return new WaitForSeconds(Time.deltaTime);
        }

    }
}

public class Upgrades : MonoBehaviour
{

    public Transform Holder;
    public ScrollSnap snap;
    public ScrollSnap scrollSnap;
    public RectTransform scrollContent;
    public class Upgrade
    {
        public UserData.CurrencyTypes currency;
        public UserData.Car.Item.ItemType type;
        public int[] Cost;
        public Upgrade(UserData.Car.Item.ItemType _type, int[] _cost, UserData.CurrencyTypes _currency)
        {
            this.type = _type;
            this.Cost = _cost;
            currency = _currency;
        }
    }
    /// <summary>
    /// Each Cost array has seven entries indexed by item Level minus one, so levels 1 to 7 map to
    /// Cost[0] to Cost[6]; entry order matches the order of UserData.Car.Items.
    /// </summary>
    private Upgrade[] List = new Upgrade[]{
        new Upgrade(UserData.Car.Item.ItemType.Intake,new int[]{1500,2500,2750,3250,3500,3700,3850},UserData.CurrencyTypes.Gold),
        new Upgrade(UserData.Car.Item.ItemType.Ignition,new int[]{2500,2750,3500,4000,4100,3700,3850},UserData.CurrencyTypes.Gold),
        new Upgrade(UserData.Car.Item.ItemType.Exhaust,new int[]{2500,2750,2850,2900,3000,3700,3850},UserData.CurrencyTypes.Gold),
        new Upgrade(UserData.Car.Item.ItemType.Turbo,new int[]{150,175,250,275,350,375,400},UserData.CurrencyTypes.Diamond),
        new Upgrade(UserData.Car.Item.ItemType.Tires,new int[]{2500,2500,2700,2750,2850,3100,3550},UserData.CurrencyTypes.Gold),
        new Upgrade(UserData.Car.Item.ItemType.Engine,new int[]{2500,2500,2700,2750,2850,3100,3550},UserData.CurrencyTypes.Gold),
    };

    public void InitializeUI()
    {

        // Rows are only built while UserData.IsLoaded is false; once it is true the method returns
        // without building rows or calling UpdateProgress and snap.Initiliaze.
        if (UserData.IsLoaded == true)
        {
            return;
        }



        for (int i = 0; i < List.Length; i++)
        {
            // Child 0 of Holder is the template row and stays in place, so built rows start at
            // index 1.
            Transform trans = Instantiate(Holder.GetChild(0), Holder);

            trans.gameObject.SetActive(true);

            var value = List[i].type.ToString();

            trans.name = List[i].type.ToString();
            // Icon sprites are loaded by the item type name from a Resources folder, e.g.
            // "Icons/Turbo".
            trans.Find("Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + value);

            trans.Find("Info").GetComponent<Text>().text = value;

            trans.Find("gem").gameObject.SetActive(List[i].currency == UserData.CurrencyTypes.Diamond);
            trans.Find("coin").gameObject.SetActive(List[i].currency == UserData.CurrencyTypes.Gold);
        }

        UpdateProgress();
        snap.Initiliaze();
    }


    public void UpdateProgress()
    {
        // Starts at 1 to skip the template row, so row i shows the car item and cost entry at i -
        // 1.
        for (int i = 1; i < Holder.childCount; i++)
        {
            Holder.GetChild(i).Find("Fill").GetComponent<Image>().fillAmount = UserData.User.CarList[UserData.User.CurrentCar].Items[i - 1].Progress;
            // Shows the price of the current level; e.g. Intake at Level 3 reads Cost[2] and
            // displays "x2750".
            Holder.GetChild(i).Find("cost").GetComponent<Text>().text = "x" + List[i - 1].Cost[UserData.User.CarList[UserData.User.CurrentCar].Items[i - 1].Level - 1];
        }
    }

    public void UpgradeItem()
    {
        // The snapped index is used directly as the index into both the upgrade table and the
        // car's Items.
        var upgrade = List[snap.CurrentIndex];
        var cost = upgrade.Cost[UserData.User.CarList[UserData.User.CurrentCar].Items[(snap.CurrentIndex)].Level - 1];
        // Not enough of the required currency opens the matching shop tab instead of buying.
        if (cost > UserData.User.Currencies.Find(x => x.Type == upgrade.currency).Amount)
        {
            if (upgrade.currency == UserData.CurrencyTypes.Diamond)
            {
                ScreenManager.Instance.OpenShop("gems");
                return;
            }
            else if (upgrade.currency == UserData.CurrencyTypes.Gold)
            {
                ScreenManager.Instance.OpenShop("coins");
                return;
            }
            return;
        }
        Debug.Log(snap.CurrentIndex);
        // IncreaseLevel returns false at Level 7, and then nothing is charged or granted.
        if (UserData.User.CarList[UserData.User.CurrentCar].Items[(snap.CurrentIndex)].IncreaseLevel())
        {
            // The cost is deducted only after the level rose, by adding its negative.
            UserData.User.AddCurrency(upgrade.currency, -cost);
            Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.InstallXUpgrades, 1, "");
            Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.InstallXYUpgrades, 1, UserData.User.CarList[UserData.User.CurrentCar].Items[(snap.CurrentIndex)].Type.ToString());
            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 10);
            UpdateProgress();
            Manager.Instance._UserData.Save();
            // Random.Range with int bounds excludes the upper one, so one of the first three
            // install clips plays.
            AudioSource.PlayClipAtPoint(SoundManager.Instance.InstallPart[UnityEngine.Random.Range(0, 3)], Camera.main.transform.position, SoundManager.CurrentSoundVolume);
        }
    }


    public void ScrollEffect()
    {
        // Sets the content to a horizontal offset of 1000 before snapping to the first index.
        scrollContent.anchoredPosition = new Vector2(1000f, 0f);
        scrollSnap.SnapToIndex(0);
    }
}
