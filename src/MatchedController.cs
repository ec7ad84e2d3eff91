/*
 * Builds the pre-match poster on the Matched scene from LalaoManager data. In "vsKeeper" mode the
 * villain striker and hero keeper are hidden and the remaining pair is centred; "vsStriker" does
 * the reverse. Agree or disagree writes the match id under matchAgreed or matchDisagreed, keyed by
 * user id. While waiting, a 30-second timer writes agreeTimeout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using UnityEngine.SceneManagement;

public class MatchedController : MonoBehaviour
{

    [SerializeField]
    private Text heroName;

    [SerializeField]
    private Text villainName;

    [SerializeField]
    private GameObject villainKeeper;

    [SerializeField]
    private GameObject villainStriker;

    [SerializeField]
    private GameObject heroKeeper;

    [SerializeField]
    private GameObject heroStriker;

    [SerializeField]
    private GameObject vsHero1;

    [SerializeField]
    private GameObject vsHero2;

    [SerializeField]
    private GameObject vsVillain1;

    [SerializeField]
    private GameObject vsVillain2;

    [SerializeField]
    private Button agree;

    [SerializeField]
    private Button disagree;

    void Awake()
    {
        FirebaseAnalytics.LogEvent("Matched");
        LalaoManager.instance.ShowSpinner(false);
        InitPoster();
    }

    private void InitPoster()
    {
        heroName.text = LalaoManager.instance.heroName;
        villainName.text = LalaoManager.instance.villainName;
        // Any other vs value leaves all four pieces and both markers showing.
        if (LalaoManager.instance.match.vs == "vsKeeper")
        {
            villainStriker.SetActive(false);
            heroKeeper.SetActive(false);
            vsVillain2.SetActive(false);
            vsHero2.SetActive(false);
            Vector3 vv = villainKeeper.transform.position;
            // Setting world x to 0 centres the one remaining piece of each side.
            vv.x = 0;
            villainKeeper.transform.position = vv;
            vv = heroStriker.transform.position;
            vv.x = 0;
            heroStriker.transform.position = vv;
            vsVillain1.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Fields/Target-Keeper");
            vsHero1.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Fields/Target-Striker");
        }
        else if (LalaoManager.instance.match.vs == "vsStriker")
        {
            villainKeeper.SetActive(false);
            heroStriker.SetActive(false);
            vsVillain2.SetActive(false);
            vsHero2.SetActive(false);
            Vector3 vv = villainStriker.transform.position;
            vv.x = 0;
            villainStriker.transform.position = vv;
            vv = heroKeeper.transform.position;
            vv.x = 0;
            heroKeeper.transform.position = vv;
            vsVillain1.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Fields/Target-Striker");
            vsHero1.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Fields/Target-Keeper");
        }
        // When matchedButton is false (status "MatchedBtn"), the buttons are hidden at once and
        // the timeout starts as if the player had already answered.
        if (!LalaoManager.instance.matchedButton)
        {
            DisableButtons();
            StartCoroutine(WaitingAgreement());
        }
    }

    private IEnumerator WaitingAgreement()
    {
        // The coroutine belongs to this component, so leaving the scene before 30 seconds cancels
        // the timeout write.
        yield return new WaitForSeconds(30);
        LalaoManager.instance.dbRef.Child("agreeTimeout").Child(LalaoManager.instance.userid).SetValueAsync(LalaoManager.instance.match.mid);
    }

    public void MatchAgreed()
    {
        FirebaseAnalytics.LogEvent("match agreement", "action", "agree");
        DisableButtons();
        // The match child is the same value GetMatchInfo copied into match.mid.
        LalaoManager.instance.dbRef.Child("matchAgreed").Child(LalaoManager.instance.userid).SetValueAsync(LalaoManager.instance.matchSnapshot.Child("match").Value.ToString());
        StartCoroutine(WaitingAgreement());
    }

    public void MatchDisagreed()
    {
        FirebaseAnalytics.LogEvent("match agreement", "action", "disagree");
        DisableButtons();
        // No timeout is started after a refusal.
        LalaoManager.instance.dbRef.Child("matchDisagreed").Child(LalaoManager.instance.userid).SetValueAsync(LalaoManager.instance.matchSnapshot.Child("match").Value.ToString());
    }

    private void DisableButtons()
    {
        disagree.gameObject.SetActive(false);
        agree.gameObject.SetActive(false);
    }
}
