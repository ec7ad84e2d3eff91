/*
 * Runs one match screen. On wake it reads the match details from LalaoManager.instance and listens
 * to the database node shoots/<heroUid>. Each snapshot there becomes either a new kick, with
 * buttons and player positions set up, or an animation of a kick that has been resolved. The
 * player's choice goes out through Shoot or Save as a JSON Shoot record written under
 * shoot/<heroUid>. Results come back in the snapshot, which is kept in the shoot field and read by
 * the score, banner and game-over code. ScoreBall draws the score markers with sprites from
 * PlayController.instance.dictScore, so this controller's Awake must run before any marker is
 * drawn.
 */
using Firebase.Analytics;
using Firebase.Database;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayController : MonoBehaviour
{
    //Prefabs

    public static PlayController instance;

    [SerializeField] private GameObject field;

    [SerializeField] private Text heroName;
    [SerializeField] private Text villainName;

    [SerializeField] private Button shootLeft;
    [SerializeField] private Button shootRight;
    [SerializeField] private Button saveLeft;
    [SerializeField] private Button saveRight;

    [SerializeField] private GameObject heroStrikerKapsily;
    [SerializeField] private GameObject heroKeeperKapsily;
    [SerializeField] private GameObject villainStrikerKapsily;
    [SerializeField] private GameObject villainKeeperKapsily;

    [SerializeField] private GameObject heroGoal;
    [SerializeField] private GameObject villainGoal;

    [SerializeField] private GameObject ballGO;

    [SerializeField] private Text heroSetsText;
    [SerializeField] private Text heroPointsText;
    [SerializeField] private Text villainSetsText;
    [SerializeField] private Text villainPointsText;
    /// <summary>
    /// Both arrays need at least four entries, because InitResources and SetScores index them 0 to
    /// 3; entry 3 also serves as the single marker shown once both sides pass three points.
    /// </summary>
    [SerializeField] private GameObject[] heroPointsBall;
    [SerializeField] private GameObject[] villainPointsBall;
    [SerializeField] private GameObject setPointsBall;
    [SerializeField] private GameObject heroSetBall;
    [SerializeField] private GameObject villainSetBall;
    /// <summary>
    /// Shows a grey cup until one side holds two sets, then that side's gold cup.
    /// </summary>
    [SerializeField] private GameObject matchSetBall;

    /// <summary>
    /// Game-over panel, opened by ShowGameOver and closed again by GameOverButton.
    /// </summary>
    [SerializeField] private GameObject GOPanel;
    [SerializeField] private GameObject GOGoldCup;
    [SerializeField] private Text GOBuyin;
    /// <summary>
    /// Shows the amount won or the buy-in lost, coloured green or red.
    /// </summary>
    [SerializeField] private Text GOVenty;
    [SerializeField] private GameObject winImage;
    [SerializeField] private GameObject loseImage;

    /// <summary>
    /// Banner shown by MatchMessage and hidden two seconds later.
    /// </summary>
    [SerializeField] private GameObject matchPanel;
    [SerializeField] private Text matchText;

    /// <summary>
    /// Its SpriteRenderer receives the image downloaded in LoadAds, when the match snapshot lists
    /// one.
    /// </summary>
    [SerializeField] private GameObject ads;
    [SerializeField] private Text videoText;

    //Data

    private DatabaseReference shootRef;
    /// <summary>
    /// Id of this player; also the key of the database nodes read and written here and of the
    /// hero's scores in each snapshot.
    /// </summary>
    private string heroUid;
    /// <summary>
    /// Key of the opponent's points, sets and timeBank in each snapshot, and sent in every Shoot
    /// record.
    /// </summary>
    private string villainUid;
    private string matchId;
    /// <summary>
    /// Expected status of the next resolved kick: HandleShootsValue compares each snapshot status
    /// with it, and NewShoot raises it by one.
    /// </summary>
    private int shootStatus;
    /// <summary>
    /// Latest snapshot from shoots/&lt;heroUid&gt;, replaced on every update; score, banner,
    /// game-over and timeout code all read this field rather than a saved copy.
    /// </summary>
    private DataSnapshot shoot;

    private AudioSource audioS;

    //Componentes

    private SpriteRenderer villainGoalSprite;
    private SpriteRenderer heroGoalSprite;
    private Kapsily heroSK;
    private Kapsily heroKK;
    private Kapsily villainSK;
    private Kapsily villainKK;
    private ScoreBall[] heroPointsBallSB;
    private ScoreBall[] villainPointsBallSB;
    private ScoreBall setPointsBallSB;
    private ScoreBall heroSetBallSB;
    private ScoreBall villainSetBallSB;
    private ScoreBall matchSetBallSB;

    //Recursos

    private Dictionary<string, AudioClip> dictAC;
    /// <summary>
    /// Public so ScoreBall.SetVX can look sprites up through PlayController.instance; the valid
    /// keys are the ones added in InitResources.
    /// </summary>
    public Dictionary<string, Sprite> dictScore;
    private Dictionary<string, Sprite> dictGoal;

    void Awake()
    {
        audioS = GetComponent<AudioSource>();
        FirebaseAnalytics.LogEvent("Play");
        // Set before InitResources and before any event can arrive, so score markers and the
        // delayed NewShoot call reach this controller.
        instance = this;

        villainGoalSprite = villainGoal.GetComponent<SpriteRenderer>();
        heroGoalSprite = heroGoal.GetComponent<SpriteRenderer>();

        LalaoManager.instance.ShowSpinner(false);
        heroUid = LalaoManager.instance.userid;
        villainUid = LalaoManager.instance.villainUid;
        // The match id read here goes into every Shoot record and into the timeout and game-over
        // writes.
        matchId = LalaoManager.instance.matchSnapshot.Child("match").Value.ToString();
        // The sprite path is built from the snapshot's field value, e.g. a field value of 2 loads
        // Fields/Field-2.
        field.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Fields/Field-" + LalaoManager.instance.matchSnapshot.Child("field").Value.ToString());

        // The controller listens on shoots/<heroUid> but writes moves to shoot/<heroUid>; the two
        // paths differ by one letter.
        shootRef = FirebaseDatabase.DefaultInstance
            .GetReference("shoots/" + heroUid);
        // Both handlers stay attached until OnDestroy runs or HandleShootsRemoved drops them.
        shootRef.ValueChanged += HandleShootsValue;
        shootRef.ChildRemoved += HandleShootsRemoved;

        heroName.text = LalaoManager.instance.heroName;
        villainName.text = LalaoManager.instance.villainName;

        // With zero here, the first snapshot always takes the new-kick branch in
        // HandleShootsValue: status 0 fails the non-zero test, and any other status differs from
        // 0.
        shootStatus = 0;

        InitResources();
        // Runs as a coroutine, so the ad image may arrive after play has started.
        StartCoroutine(LoadAds());
    }

    private void InitResources()
    {
        dictScore = new Dictionary<string, Sprite>();
        dictScore.Add("V-Hero", Resources.Load<Sprite>("Scores/V-Hero"));
        dictScore.Add("X-Villain", Resources.Load<Sprite>("Scores/X-Villain"));
        dictScore.Add("Star-Hero", Resources.Load<Sprite>("Scores/Star-Hero"));
        dictScore.Add("Star-Villain", Resources.Load<Sprite>("Scores/Star-Villain"));
        dictScore.Add("Star-Grey", Resources.Load<Sprite>("Scores/Star-Grey"));
        dictScore.Add("Cup-Grey", Resources.Load<Sprite>("Scores/Cup-Grey"));
        dictScore.Add("Cup-Gold-Hero", Resources.Load<Sprite>("Scores/Cup-Gold-Hero"));
        dictScore.Add("Cup-Gold-Villain", Resources.Load<Sprite>("Scores/Cup-Gold-Villain"));

        dictGoal = new Dictionary<string, Sprite>();
        dictGoal.Add("Goal-White", Resources.Load<Sprite>("Goals/Goal-White"));
        dictGoal.Add("Goal-Green", Resources.Load<Sprite>("Goals/Goal-Green"));
        dictGoal.Add("Goal-Red", Resources.Load<Sprite>("Goals/Goal-Red"));

        dictAC = new Dictionary<string, AudioClip>();
        dictAC.Add("RefereeShoot", Resources.Load<AudioClip>("Audios/RefereeShoot"));
        dictAC.Add("RefereeGameOver", Resources.Load<AudioClip>("Audios/RefereeGameOver"));
        dictAC.Add("BallShoot", Resources.Load<AudioClip>("Audios/BallShoot"));
        dictAC.Add("BallGoal", Resources.Load<AudioClip>("Audios/BallGoal"));
        dictAC.Add("Boo", Resources.Load<AudioClip>("Audios/Boo"));
        dictAC.Add("Hourra", Resources.Load<AudioClip>("Audios/Hourra"));
        dictAC.Add("KeeperSave", Resources.Load<AudioClip>("Audios/KeeperSave"));
        dictAC.Add("CrowdWinnerHero", Resources.Load<AudioClip>("Audios/CrowdWinnerHero"));
        dictAC.Add("CrowdWinnerVillain", Resources.Load<AudioClip>("Audios/CrowdWinnerVillain"));

        heroSK = heroStrikerKapsily.GetComponent<Kapsily>();
        heroKK = heroKeeperKapsily.GetComponent<Kapsily>();
        villainSK = villainStrikerKapsily.GetComponent<Kapsily>();
        villainKK = villainKeeperKapsily.GetComponent<Kapsily>();

        setPointsBallSB = setPointsBall.GetComponent<ScoreBall>();
        heroSetBallSB = heroSetBall.GetComponent<ScoreBall>();
        villainSetBallSB = villainSetBall.GetComponent<ScoreBall>();
        matchSetBallSB = matchSetBall.GetComponent<ScoreBall>();

        // Four markers per side: points fill markers 0 to 3 from the left, and at scores where
        // both sides pass three, only marker 3 stays visible.
        heroPointsBallSB = new ScoreBall[4];
        villainPointsBallSB = new ScoreBall[4];
        for (int i = 0; i < 4; i++)
        {
            heroPointsBallSB[i] = heroPointsBall[i].GetComponent<ScoreBall>();
            villainPointsBallSB[i] = villainPointsBall[i].GetComponent<ScoreBall>();
        }
    }

    private void OnDestroy()
    {
        shootRef.ValueChanged -= HandleShootsValue;
        shootRef.ChildRemoved -= HandleShootsRemoved;
    }

    /// <summary>
    /// Removing any child under shoots/&lt;heroUid&gt; detaches both listeners, so the screen stops
    /// reacting to later writes there. OnDestroy removes the same pair again.
    /// </summary>
    public void HandleShootsRemoved(object sender, ChildChangedEventArgs args)
    {
        shootRef.ValueChanged -= HandleShootsValue;
        shootRef.ChildRemoved -= HandleShootsRemoved;
    }

    /// <summary>
    /// Every change under shoots/&lt;heroUid&gt; lands here. A non-zero status equal to shootStatus
    /// means the pending kick is resolved, so it is animated. Any other status resyncs shootStatus
    /// and starts a fresh kick, and NewShoot then moves shootStatus one ahead. Example: a first
    /// snapshot with status 0 sets shootStatus to 0, NewShoot makes it 1, and the next snapshot
    /// with status 1 plays the kick animation.
    /// </summary>
    public void HandleShootsValue(object sender, ValueChangedEventArgs args)
    {
        // On a listener error the Play scene is reloaded, which rebuilds this controller and
        // subscribes again.
        if (args.DatabaseError != null)
        {
            LalaoManager.instance.ShowPopupMessage("Shoots Error!");
            SceneManager.LoadScene("Play");
            return;
        }

        shoot = args.Snapshot;
        // A timeOut child ends the match at once, without animating or setting up a kick.
        if (shoot.Child("timeOut").Exists)
        {
            ShowGameOver();
            return;
        }
        int status = Convert.ToInt32(shoot.Child("status").Value.ToString());

        //Tempo de espera real
        if (shoot.Child("firstAction").Value.ToString() == heroUid)
        {
            // Every update whose firstAction is the hero starts its own wait, so several timers
            // can run at once; each compares against the status it was started with.
            StartCoroutine(TimeAfterShoot(status));
        }

        if (status != 0 && shootStatus == status)
        {
            //Resultado do último tiro
            PlaySound("RefereeShoot", 1f);
            StartCoroutine(AnimateShoot(shoot));
        }
        else
        {
            // Take the server status before NewShoot adds one, so the next snapshot carrying the
            // raised value is recognised as this kick's result.
            shootStatus = status;
            NewShoot(true);
        }
    }

    /// <summary>
    /// Colours: "hero" gives green (38,160,62), "villain" gives red (194,6,20), and anything else
    /// gives white. Each call starts its own two-second hide.
    /// </summary>
    private void MatchMessage(string msg, string color)
    {
        if(color == "hero")
        {
            matchText.color = new Color(38.0f / 255.0f, 160.0f / 255.0f, 62.0f / 255.0f, 1);
        } else if (color == "villain")
        {
            matchText.color = new Color(194.0f / 255.0f, 6.0f / 255.0f, 20.0f / 255.0f, 1);
        } else
        {
            matchText.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 1);
        }
        matchText.text = msg;
        matchPanel.SetActive(true);
        StartCoroutine(HideMatchMessage());
    }

    private IEnumerator HideMatchMessage()
    {
        yield return new WaitForSeconds(2);
        matchPanel.SetActive(false);
    }

    /// <summary>
    /// Builds a banner from the current snapshot's points and sets. Worked cases: 4-4 gives Deuce
    /// in white; 5-4 gives Advantage and the hero name, which becomes Match Point and Advantage
    /// when the hero also holds one set; 4-2 with no sets gives Set Point and the hero name.
    /// Nothing is shown while neither side is past three points.
    /// </summary>
    private void ShowMatchMessage()
    {
        // mostra a mensagem de diuce, advantage, etc.

        int heroPoints = Convert.ToInt32(shoot.Child(heroUid).Child("points").Value.ToString());
        heroPointsText.text = heroPoints.ToString();

        int villainPoints = Convert.ToInt32(shoot.Child(villainUid).Child("points").Value.ToString());
        villainPointsText.text = villainPoints.ToString();

        int heroSets = Convert.ToInt32(shoot.Child(heroUid).Child("sets").Value.ToString());
        heroSetsText.text = heroSets.ToString();

        int villainSets = Convert.ToInt32(shoot.Child(villainUid).Child("sets").Value.ToString());
        villainSetsText.text = villainSets.ToString();

        string msg = string.Empty;
        string color = string.Empty;
        // Both sides past three points: a level score is deuce, otherwise the leader has
        // advantage.
        if (heroPoints > 3 && villainPoints > 3)
        {
            if (heroPoints == villainPoints)
            {
                msg = "Deuce";
                color = "white";
            }
            else if (heroPoints > villainPoints)
            {
                msg = "Advantage " + Environment.NewLine + heroName.text;
                color = "hero";
            }
            else
            {
                msg = "Advantage " + Environment.NewLine + villainName.text;
                color = "villain";
            }
        }
        // A leader past three points gets Set Point, or Match Point when already holding one set,
        // put in front of any deuce or advantage text.
        if (heroPoints > 3 && heroPoints > villainPoints)
        {
            if(heroSets == 1)
            {
                msg = msg == string.Empty ? "Match Point" + Environment.NewLine + heroName.text : "Match Point and " + msg;
            } else
            {
                msg = msg == string.Empty ? "Set Point" + Environment.NewLine + heroName.text : "Set Point and " + msg;
            }
            color = "hero";
        }
        else if (villainPoints > 3 && villainPoints > heroPoints)
        {
            if (villainSets == 1)
            {
                msg = msg == string.Empty ? "Match Point" + Environment.NewLine + villainName.text : "Match Point and " + msg;
            } else
            {
                msg = msg == string.Empty ? "Set Point" + Environment.NewLine + villainName.text : "Set Point and " + msg;
            }
            color = "villain";
        }
        if (msg != string.Empty)
        {
            MatchMessage(msg, color);
        }
    }

    /// <summary>
    /// Plays the referee and winning-crowd sounds, then fills the game-over panel. Buy-in values
    /// 11, 33, 55 and 109 set the label and a winning amount of 20, 60, 100 or 200. Any other value
    /// leaves the label unchanged and the amount at 0. The winner sees +amount and the loser sees
    /// -buyin, e.g. a buy-in of 33 shows +60 or -33.
    /// </summary>
    private void ShowGameOver()
    {
        PlaySound("RefereeGameOver", 1f);

        // Any winner id other than the hero's counts as the villain; the word is reused to build
        // the sound key and the cup sprite path.
        string winner = shoot.Child("winner").Value.ToString() == heroUid ? "Hero" : "Villain";
        PlaySound("CrowdWinner" + winner, 1f);

        int buyin = Convert.ToInt32(shoot.Child("buyin").Child("buyin").Value.ToString());
        int venty = 0;
        if (buyin == 11)
        {
            GOBuyin.text = "(Buy-in 10+1)";
            venty = 20;
        }
        else if (buyin == 33)
        {
            GOBuyin.text = "(Buy-in 30+3)";
            venty = 60;
        }
        else if (buyin == 55)
        {
            GOBuyin.text = "(Buy-in 50+5)";
            venty = 100;
        }
        else if (buyin == 109)
        {
            GOBuyin.text = "(Buy-in 100+9)";
            venty = 200;
        }
        if (winner == "Hero")
        {
            winImage.SetActive(true);
            loseImage.SetActive(false);
            GOVenty.text = "+" + venty;
            videoText.text = "Watch video to earn 11 more coins";
            GOVenty.color = new Color(38.0f / 255.0f, 160.0f / 255.0f, 62.0f / 255.0f, 1);
        }
        else
        {
            winImage.SetActive(false);
            loseImage.SetActive(true);
            GOVenty.text = "-" + buyin;
            videoText.text = "Watch video to get 11 coins";
            GOVenty.color = new Color(194.0f / 255.0f, 6.0f / 255.0f, 20.0f / 255.0f, 1);
        }
        GOPanel.SetActive(true);
        // Loaded straight from Resources by path, not from dictScore, giving Cup-Gold-Hero or
        // Cup-Gold-Villain.
        GOGoldCup.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Scores/Cup-Gold-" + winner);
    }

    /// <summary>
    /// Writes the match id under gameOver/&lt;userid&gt; and hides the panel; it does not change
    /// scene.
    /// </summary>
    public void GameOverButton()
    {
        LalaoManager.instance.dbRef.Child("gameOver").Child(LalaoManager.instance.userid).SetValueAsync(LalaoManager.instance.matchSnapshot.Child("match").Value.ToString());
        GOPanel.SetActive(false);
    }

    /// <summary>
    /// Records the game over first, then asks LalaoManager to show the video.
    /// </summary>
    public void VideoButton()
    {
        GameOverButton();
        LalaoManager.instance.ShowVideo();
    }

    //Cada tiro da partida
    public void NewShoot(bool ns)
    {
        //Novo tiro do jogador
        shootStatus++;
        // ns is true when this comes from a fresh snapshot and false after a played kick; only the
        // false case can reset markers at zero points and show the banner.
        SetScores(shoot, ns);
        if (!ns)
        {
            ShowMatchMessage();
        }

        // A gameOver child ends the match instead of setting up the next kick.
        if (shoot.Child("gameOver").Exists)
        {
            ShowGameOver();
        }
        else
        {
            //Inicia um novo gol
            Striker(shoot.Child("nextStriker").Value.ToString() == heroUid, shoot.Child("firstAction").Value.ToString());
        }
    }

    //Animacao de cada tiro
    private IEnumerator AnimateShoot(DataSnapshot data)
    {
        // Short pause after the referee sound before the buttons vanish and the players move.
        yield return new WaitForSeconds(0.5f);

        shootLeft.gameObject.SetActive(false);
        shootRight.gameObject.SetActive(false);
        saveLeft.gameObject.SetActive(false);
        saveRight.gameObject.SetActive(false);

        bool isStriker = data.Child("striker").Value.ToString() == heroUid;
        // Values are compared through their text form: only the text True counts as right, and any
        // other text is treated as not right.
        bool isShootRight = data.Child("shoot").Value.ToString() == "True";
        bool isSaveRight = data.Child("save").Value.ToString() == "True";

        // Players go back to their start spots first, so every animation begins from the same
        // layout.
        PositionPlayers(isStriker);
        if (isStriker)
        {
            villainKK.SetSave(isSaveRight);
            // The villain keeper's dive is set first; the ball then gets the hero striker and
            // villain keeper objects before the striker is told to shoot.
            ballGO.GetComponent<Ball>().SetShoot(isStriker, isShootRight, heroStrikerKapsily, villainKeeperKapsily);
            heroSK.StrikerToShoot();

        }
        else
        {
            heroKK.SetSave(isSaveRight);
            ballGO.GetComponent<Ball>().SetShoot(isStriker, isShootRight, villainStrikerKapsily, heroKeeperKapsily);
            villainSK.StrikerToShoot();
        }
    }

    /// <summary>
    /// Shows points and sets from a snapshot as text and as markers. While neither side is past
    /// three, the first n markers of each side get V or X; e.g. hero 2, villain 1 marks hero
    /// markers 0 and 1 and villain marker 0. Once both pass three, only marker 3 remains: V for a
    /// hero lead, X for a villain lead, empty at deuce. Set stars and the cup are redrawn from the
    /// set counts on every call.
    /// </summary>
    private void SetScores(DataSnapshot data, bool ns)
    {
        int heroPoints = Convert.ToInt32(data.Child(heroUid).Child("points").Value.ToString());
        heroPointsText.text = heroPoints.ToString();

        int villainPoints = Convert.ToInt32(data.Child(villainUid).Child("points").Value.ToString());
        villainPointsText.text = villainPoints.ToString();

        int heroSets = Convert.ToInt32(data.Child(heroUid).Child("sets").Value.ToString());
        heroSetsText.text = heroSets.ToString();

        int villainSets = Convert.ToInt32(data.Child(villainUid).Child("sets").Value.ToString());
        villainSetsText.text = villainSets.ToString();

        // After a played kick with both point counts back at zero, each marker is switched off and
        // on again before being redrawn below.
        if (heroPoints + villainPoints == 0 && !ns)
        {
            for (int i = 0; i < 4; i++)
            {
                heroPointsBall[i].SetActive(false);
                villainPointsBall[i].SetActive(false);
                heroPointsBall[i].SetActive(true);
                villainPointsBall[i].SetActive(true);
            }
            setPointsBall.SetActive(false);
            setPointsBall.SetActive(true);
        }

        if (heroPoints > 3 && villainPoints > 3)
        {
            for (int i = 0; i < 3; i++)
            {
                heroPointsBall[i].SetActive(false);
                villainPointsBall[i].SetActive(false);
            }
            heroPointsBallSB[3].SetVX(heroPoints > villainPoints ? "V-Hero" : string.Empty);
            villainPointsBallSB[3].SetVX(heroPoints < villainPoints ? "X-Villain" : string.Empty);
        }
        else
        {
            // Clear all four markers first, so marks from earlier scores don't stay visible.
            for (int i = 0; i < 4; i++)
            {
                heroPointsBall[i].SetActive(true);
                heroPointsBallSB[i].SetVX(string.Empty);
                villainPointsBall[i].SetActive(true);
                villainPointsBallSB[i].SetVX(string.Empty);
            }
            for (int i = 0; i < heroPoints; i++)
            {
                heroPointsBallSB[i].SetVX("V-Hero");
            }
            for (int i = 0; i < villainPoints; i++)
            {
                villainPointsBallSB[i].SetVX("X-Villain");
            }
        }

        // The middle set marker is drawn grey here; PlayScore gives it a coloured star through its
        // particle call.
        setPointsBallSB.SetVX("Star-Grey");
        heroSetBallSB.SetVX(heroSets > 0 ? "Star-Hero" : "Star-Grey");
        villainSetBallSB.SetVX(villainSets > 0 ? "Star-Villain" : "Star-Grey");
        

        // Two sets show that side's gold cup; anything less keeps the cup grey.
        if (heroSets == 2)
        {
            matchSetBallSB.SetVX("Cup-Gold-Hero");
        }
        else if (villainSets == 2)
        {
            matchSetBallSB.SetVX("Cup-Gold-Villain");
        }
        else
        {
            matchSetBallSB.SetVX("Cup-Grey");
        }
    }

    /// <summary>
    /// Only the two players in this kick stay active: the hero striker at y -6 facing the villain
    /// keeper at y 9, or the hero keeper at y -9 facing the villain striker at y 6. The ball
    /// returns to the origin and both goals turn white, clearing the green or red from the last
    /// result.
    /// </summary>
    private void PositionPlayers(bool isStriker)
    {
        if (isStriker)
        {
            heroStrikerKapsily.SetActive(true);
            heroKeeperKapsily.SetActive(false);
            heroStrikerKapsily.transform.position = new Vector3(0.0f, -6.0f, 0.0f);
            heroSK.StopMoving();

            villainKeeperKapsily.SetActive(true);
            villainStrikerKapsily.SetActive(false);
            villainKeeperKapsily.transform.position = new Vector3(0.0f, 9.0f, 0.0f);
            villainKK.StopMoving();
        }
        else
        {
            heroStrikerKapsily.SetActive(false);
            heroKeeperKapsily.SetActive(true);
            heroKeeperKapsily.transform.position = new Vector3(0.0f, -9.0f, 0.0f);
            heroKK.StopMoving();

            villainKeeperKapsily.SetActive(false);
            villainStrikerKapsily.SetActive(true);
            villainStrikerKapsily.transform.position = new Vector3(0.0f, 6.0f, 0.0f);
            villainSK.StopMoving();
        }
        ballGO.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
        ballGO.GetComponent<Ball>().StopMoving();

        villainGoal.GetComponent<SpriteRenderer>().sprite = dictGoal["Goal-White"];
        heroGoal.GetComponent<SpriteRenderer>().sprite = dictGoal["Goal-White"];
    }

    //Preparacao de cada gol
    private void Striker(bool isStriker, string first)
    {
        // When firstAction is the hero the buttons stay hidden; the same condition starts the
        // villain timer in HandleShootsValue. Otherwise the hero gets shoot buttons as striker and
        // save buttons as keeper.
        if (first != heroUid)
        {
            shootLeft.gameObject.SetActive(isStriker);
            shootRight.gameObject.SetActive(isStriker);
            saveLeft.gameObject.SetActive(!isStriker);
            saveRight.gameObject.SetActive(!isStriker);
        }
        PositionPlayers(isStriker);
    }

    /// <summary>
    /// Hides the save buttons so only one choice goes out, then writes a Shoot record with shoot
    /// false and the chosen side to shoot/&lt;heroUid&gt;, replacing whatever was stored there. The
    /// result returns through the shoots listener.
    /// </summary>
    public void Save(bool right)
    {
        FirebaseAnalytics.LogEvent("Keeper", "save", right ? "Right" : "Left");

        saveLeft.gameObject.SetActive(false);
        saveRight.gameObject.SetActive(false);

        // Within this method the local shoot hides the snapshot field of the same name.
        Shoot shoot = new Shoot(heroUid, matchId, false, right, villainUid);
        string json = JsonUtility.ToJson(shoot);
        LalaoManager.instance.dbRef.Child("shoot").Child(heroUid).SetRawJsonValueAsync(json);
    }

    /// <summary>
    /// Same flow as Save but with shoot true; JsonUtility writes the public fields uid, match,
    /// shoot, right and villain.
    /// </summary>
    public void Shoot(bool right)
    {
        FirebaseAnalytics.LogEvent("Striker", "shoot", right ? "Right" : "Left");

        shootLeft.gameObject.SetActive(false);
        shootRight.gameObject.SetActive(false);

        Shoot shoot = new Shoot(heroUid, matchId, true, right, villainUid);
        string json = JsonUtility.ToJson(shoot);
        LalaoManager.instance.dbRef.Child("shoot").Child(heroUid).SetRawJsonValueAsync(json);
    }

    /// <summary>
    /// Waits for the villain's timeBank plus 5000, both in milliseconds, turned into whole seconds
    /// by integer division: a timeBank of 7300 gives 12300 / 1000 = 12 seconds. If the latest
    /// snapshot still carries the same status, a villainTimeout entry holding the match id is
    /// written under the hero's id.
    /// </summary>
    IEnumerator TimeAfterShoot(int status)
    {
        float timeWait = (Convert.ToInt32(shoot.Child(villainUid).Child("timeBank").Value.ToString()) + 5000) / 1000;
        yield return new WaitForSeconds(timeWait);
        
        if (Convert.ToInt32(shoot.Child("status").Value.ToString()) == status)
        {
            LalaoManager.instance.dbRef.Child("villainTimeout").Child(heroUid).SetValueAsync(matchId);
        }
    }

    public void Menu()
    {
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Each kick gives a point: a goal goes to the striker, a save to the keeper. The goal aimed at
    /// turns green when the hero gains the point and red when the villain does. Two seconds later
    /// NewShoot(false) prepares the next kick.
    /// </summary>
    public void IsGoal(bool goal, bool isHeroStriker)
    {
        if (goal)
        {
            PlaySound("BallGoal", 1.0f);
            if (isHeroStriker)
            {
                villainGoalSprite.sprite = dictGoal["Goal-Green"];
                PlayScore("Hero");
            }
            else
            {
                heroGoalSprite.sprite = dictGoal["Goal-Red"];
                PlayScore("Villain");
            }
        }
        else
        {
            PlaySound("KeeperSave", 1.0f);
            if (isHeroStriker)
            {
                villainGoalSprite.sprite = dictGoal["Goal-Red"];
                PlayScore("Villain");
            }
            else
            {
                heroGoalSprite.sprite = dictGoal["Goal-Green"];
                PlayScore("Hero");
            }
        }
        StartCoroutine(WaitingSeconds(2.0f));
    }

    private IEnumerator WaitingSeconds(float t)
    {
        yield return new WaitForSeconds(t);
        instance.NewShoot(false);
    }

    /// <summary>
    /// Counts are read from the current snapshot and copied to the texts. When its sets flag reads
    /// True, the middle marker plays a star, followed by the cup at two sets or by that side's set
    /// star otherwise. If not, the marker for the side's point count plays, e.g. a hero count of 2
    /// plays marker 1; from 4 points on it is always marker 3.
    /// </summary>
    private void PlayScore(string color)
    {
        int heroPoints = Convert.ToInt32(shoot.Child(heroUid).Child("points").Value.ToString());
        int heroSets = Convert.ToInt32(shoot.Child(heroUid).Child("sets").Value.ToString());
        int villainPoints = Convert.ToInt32(shoot.Child(villainUid).Child("points").Value.ToString());
        int villainSets = Convert.ToInt32(shoot.Child(villainUid).Child("sets").Value.ToString());
        heroPointsText.text = heroPoints.ToString();
        villainPointsText.text = villainPoints.ToString();
        heroSetsText.text = heroSets.ToString();
        villainSetsText.text = villainSets.ToString();

        if (color == "Hero")
        {
            PlaySound("Hourra", 1.0f);
            bool sets = shoot.Child("sets").Value.ToString() == "True";
            
            if (sets)
            {
                setPointsBallSB.PlayParticle("v", "Star-Hero");
                if (heroSets == 2)
                {
                    matchSetBallSB.PlayParticle("c", "Cup-Gold-Hero");
                }
                else
                {
                    heroSetBallSB.PlayParticle("v", "Star-Hero");
                }
            }
            else
            {

                if (heroPoints < 4)
                {
                    heroPointsBallSB[heroPoints - 1].PlayParticle("v", "V-Hero");
                }
                else
                {
                    heroPointsBallSB[3].PlayParticle("v", "V-Hero");
                }
            }
        }
        else
        {
            PlaySound("Boo", 1.0f);

            bool sets = shoot.Child("sets").Value.ToString() == "True";
            
            if (sets)
            {
                setPointsBallSB.PlayParticle("x", "Star-Villain");
                if (villainSets == 2)
                {
                    matchSetBallSB.PlayParticle("c", "Cup-Gold-Villain");
                }
                else
                {
                    villainSetBallSB.PlayParticle("x", "Star-Villain");
                }
            }
            else
            {

                if (villainPoints < 4)
                {
                    villainPointsBallSB[villainPoints - 1].PlayParticle("x", "X-Villain");
                }
                else
                {
                    villainPointsBallSB[3].PlayParticle("x", "X-Villain");
                }
            }
        }
    }

    /// <summary>
    /// The key must be one added in InitResources; any other key throws KeyNotFoundException.
    /// PlayOneShot lets clips overlap on the one AudioSource.
    /// </summary>
    public void PlaySound(string path, float vol)
    {
        AudioClip ac = dictAC[path];
        audioS.PlayOneShot(ac, vol);
    }

    /// <summary>
    /// Acts only when the match snapshot has an ads value: that value is fetched as a URL with WWW,
    /// and a downloaded texture becomes a sprite covering the whole image with a centred pivot.
    /// </summary>
    private IEnumerator LoadAds()
    {
        if (LalaoManager.instance.matchSnapshot.Child("ads").Exists)
        {
            WWW www = new WWW(LalaoManager.instance.matchSnapshot.Child("ads").Value.ToString());
            yield return www;
            if (www.texture != null)
            {
                ads.GetComponent<SpriteRenderer>().sprite = Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}

/// <summary>
/// One score marker: the vx child shows a sprite from PlayController.instance.dictScore, and
/// PlayParticle picks one of three particle systems.
/// </summary>
public class ScoreBall : MonoBehaviour
{
    [SerializeField] private GameObject vx;
    [SerializeField] private ParticleSystem x;
    [SerializeField] private ParticleSystem v;
    [SerializeField] private ParticleSystem c;

    private SpriteRenderer sr;

    /// <summary>
    /// Caches the renderer and hides the mark; SetVX relies on sr being set here before its first
    /// call.
    /// </summary>
    void Start()
    {
        sr = vx.GetComponent<SpriteRenderer>();
        vx.SetActive(false);
    }

    /// <summary>
    /// An empty key clears the sprite but still activates vx, so the marker shows with no image.
    /// </summary>
    public void SetVX(string vx)
    {
        sr.sprite = vx == string.Empty ? null : PlayController.instance.dictScore[vx];
        this.vx.SetActive(true);
    }

    /// <summary>
    /// "v" plays v and "x" plays x; any other text plays c, as PlayScore does with "c" for the cup.
    /// The sprite is set before the particles start.
    /// </summary>
    public void PlayParticle(string p, string vx)
    {
        SetVX(vx);
        if (p == "v")
        {
            v.Play();
        }
        else if (p == "x")
        {
            x.Play();
        }
        else
        {
            c.Play();
        }
    }
}

/// <summary>
/// Plain record sent as JSON under shoot/&lt;heroUid&gt;: shoot is true for a kick and false for a
/// save, and right holds the chosen side. The empty constructor leaves every field at its default.
/// </summary>
public class Shoot
{
    public string uid;
    public string match;
    public bool shoot;
    public bool right;
    public string villain;

    public Shoot()
    {

    }

    public Shoot(string id, string mid, bool s, bool r, string v)
    {
        uid = id;
        match = mid;
        shoot = s;
        right = r;
        villain = v;
    }
}
