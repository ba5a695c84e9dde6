/*
 * Singleton that drives the menu and race UI. Other code calls it to refresh currency and XP
 * displays, show notifications and the shop, switch between menu and race panels, and scroll the
 * dealer list to the current car. Awake sets Instance and wires the quick-game and promotional
 * buttons, so Instance is usable only after Awake has run.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class ScreenManager : MonoBehaviour
{
    public static ScreenManager Instance;
    [SerializeField] DynamicIntText[] DiamondText;
    [SerializeField] DynamicIntText[] GoldText;
    [SerializeField] Text XPText;
    [SerializeField] Filler XPFiller;

    public GameObject PanelAssetLoad;
    public Filler AssetLoadFill;

    public GameCar UserCar;

    public Button InstagramInteraction;
    public Button[] QuickGame;
    public Visibility PanelMenu;
    public RectTransform DealerHolder;

    public Visibility PanelGame;
    public Visibility PanelLoading;
    public TextThreeDot LoadingInfo;

    public Visibility PanelWaiting;
    public Visibility PanelMatchFound;
    public GameObject ObjectRaceAgainWithAI, ObjectRaceAgainOnline;
    public Text OpponentRematch, OpponentWaiting;
    public Button UserRematch;

    public Visibility PanelRaceFinished;
    public Text FinishTimeOpponent;
    public GameObject PayoutCoin;
    public GameObject PayoutDiamond;
    public Text FinishTimeUser;

    public GameObject MatchResultWin;
    public GameObject MatchResultLose;

    public Transform OpponentName;
    public Text Username;

    public DynamicIntText Payout;
    public GameObject PayoutButton;
    public Text CurrentGear;

    public Visibility PanelNotification;
    public Text NotificationHeaderText;
    public Text NotificationText;
    public GameObject NoAdCoins;
    public Text ChallengeCoinReward;
    public Text ChallengeGemReward;

    public GameObject OnlineUsername;
    public Text OnlineRecord;
    public InputField UsernameInput;
    public Button facebookLogin;
    public Button facebookLogout;

    public Visibility PowerShift;
    public Visibility FireworkColorful;
    public Visibility GearUpTutorial;
    public Animator RemoveAdsAnimator;
    public GameObject RestorePurchases;
    public Visibility careerPanel;
    public RectTransform careerHolder;
    public ScrollRect carrerView;

    public GameObject blocker;
    public RectTransform[] waitingGauge;
    public GameObject Gesture_Coins,Gesture_Gems;

    public GameObject[] disableWhilePlaying;
    public Action OnNotifOk;
    public Action OnNotifClose;

    public Visibility PanelShop;
    public Transform ShopHolder;
    public Text ShopHeader;
    public RectTransform RPMPointer;
    public Counter GameCounter;

    [SerializeField] ScrollRect DealerScrollView;
    Vector2 anchoredPos;
    [SerializeField] Text RacesWon;
    [SerializeField] Text CarsUnlocked;
    [SerializeField] Text DaysPlayed;

    void Awake()
    {
        // Set before anything else so callbacks and other scripts can reach this component through
        // Instance.
        Instance = this;
        foreach (Button b in QuickGame)
        {
            // Every quick-game button starts the same game, passing true.
            b.onClick.AddListener(() =>
            {
                Manager.Instance.StartGame(true);
            });
        }

        // Opens a fixed external page, sets a flag on the user, grants 3 diamonds and 150 gold,
        // then hides the button so it can't be pressed again while hidden.
        InstagramInteraction.onClick.AddListener(() =>
        {
            Application.OpenURL("https://www.instagram.com/example_game_page/");
            UserData.User.InstagramInteracted = true;
            UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, 3);
            UserData.User.AddCurrency(UserData.CurrencyTypes.Gold, 150);
            InstagramInteraction.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Receives a currency type and its new total: diamond and gold totals go to every matching
    /// counter, XP becomes the filler fraction, and Level goes to the text; other types are
    /// ignored.
    /// </summary>
    public void OnCurrencyUpdate(UserData.CurrencyTypes type, int amount)
    {
        switch (type)
        {
            case UserData.CurrencyTypes.Diamond:
                foreach (DynamicIntText d in DiamondText)
                {
                    d.text = amount;
                }
                break;
            case UserData.CurrencyTypes.Gold:
                foreach (DynamicIntText d in GoldText)
                {
                    d.text = amount;
                }
                break;
            case UserData.CurrencyTypes.XP:
                // The cast to float avoids integer division; 50 XP toward a NextLevel of 200 fills
                // 0.25.
                XPFiller.fillAmount = (float)amount / UserData.User.NextLevel;
                break;
            case UserData.CurrencyTypes.Level:
                XPText.text = amount.ToString();
                break;
        }
    }

    public void UpdateOnlineRecord()
    {
        // Rendered as "W (W) - L (L)", e.g. "3 (W) - 1 (L)".
        OnlineRecord.text = UserData.User._Records.WonOnline + " (W) - " + UserData.User._Records.LoseOnline + " (L)";
    }
    #region NOTIFICATION
    public void ShowNotification(string header, string text)
    {
        PanelNotification.Open(true);
        NotificationHeaderText.text = header;
        NotificationText.text = text;
    }
    /// <summary>
    /// Both NotifOk and NotifClose close the panel before invoking their callback; the callbacks
    /// are not cleared here, so whatever was last assigned runs again on the next notification.
    /// </summary>
    public void NotifOk()
    {
        PanelNotification.Open(false);
        OnNotifOk?.Invoke();
    }
    public void NotifClose()
    {
        PanelNotification.Open(false);
        OnNotifClose?.Invoke();
    }

    /// <summary>
    /// Shows only the children of ShopHolder whose name contains idPrefix; the header reads COIN
    /// SHOP when the prefix contains "coins" and GEM SHOP otherwise.
    /// </summary>
    public void OpenShop(string idPrefix)
    {
        foreach (Transform t in ShopHolder)
        {
            t.gameObject.SetActive(t.name.Contains(idPrefix));
        }
        ShopHeader.text = idPrefix.Contains("coins") ? "COIN SHOP" : "GEM SHOP";
        PanelShop.Open(true);
    }
    #endregion
    #region SCREEN
    /// <summary>
    /// True shows the race panel and hides the menu and garage car; false does the reverse and also
    /// moves the main camera back to its menu position. The loading and finished panels close
    /// either way.
    /// </summary>
    public void Game(bool Value = true)
    {
        Debug.Log("Game()");
        PanelGame.Open(Value);
        PanelMenu.Open(!Value);
        PanelRaceFinished.Open(false);
        UserCar.gameObject.SetActive(!Value);
        PanelLoading.Close();
        if (!Value)
        {
            Camera.main.transform.position = new Vector3(.04f, .44f, -10);
        }
    }

    public void SnapToCurrentCar()
    {
        RectTransform target;
        // Car ids have slashes stripped to match the child names under DealerHolder; Find returns
        // null if no child matches.
        string targetPath = UserData.User.CarList[UserData.User.CurrentCar].CarId.Replace("/", "");
        target = DealerHolder.Find(targetPath).GetComponent<RectTransform>();
        // Forces layout so the positions read below reflect the current frame.
        Canvas.ForceUpdateCanvases();

        // Offset between the holder and the target car in the scroll view's local space, i.e. how
        // far to move the holder to bring the car to the view's origin; y is then kept at its
        // current value and x is shifted by 287.
        anchoredPos = (Vector2)DealerScrollView.transform.InverseTransformPoint(DealerHolder.position)
                      - (Vector2)DealerScrollView.transform.InverseTransformPoint(target.position);
        anchoredPos.y = DealerHolder.anchoredPosition.y;
        anchoredPos += new Vector2(287, 0);
        StartCoroutine(SmoothSnap());
    }

    /// <summary>
    /// Eases DealerHolder toward anchoredPos for up to one second of fixed steps, closing 10 ×
    /// fixedDeltaTime of the gap each step; once within 200 units it snaps exactly and stops.
    /// </summary>
    IEnumerator SmoothSnap()
    {
        float counter = 1;
        while (counter > 0f)
        {
            yield return new WaitForFixedUpdate();
            counter -= Time.fixedDeltaTime;
            if (Vector2.Distance(DealerHolder.anchoredPosition, anchoredPos) > 200)
            {
                DealerHolder.anchoredPosition = Vector3.Lerp(DealerHolder.anchoredPosition, anchoredPos, Time.fixedDeltaTime * 10);
            }
            else
            {
                DealerHolder.anchoredPosition = anchoredPos;
                counter = 0;
            }
        }
    }

    public void SetResults()
    {
        RacesWon.text = UserData.User._Records.CompletedAll.ToString();
        // Shown as one less than the number of owned cars.
        CarsUnlocked.text = (UserData.User.CarList.Count - 1).ToString();
        DaysPlayed.text = (UserData.User.Currencies.Find(t=>t.Type == UserData.CurrencyTypes.DaysAfter)).Amount.ToString();
    }
    #endregion
}
