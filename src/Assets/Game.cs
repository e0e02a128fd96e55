/*
 * Runs a rhythm game that switches between menu, level choice, play and score panels by turning
 * their GameObjects on and off. Picking a level parses a chart file from the persistent data path
 * and derives beat and measure lengths from its bpm. Each Update then walks the chart by elapsed
 * time, spawns a note for each marked subdivision, and queues the times at which the note and the
 * ball are due. Player moves arrive through MoveBall as a flag that the next Update passes to
 * CheckWin, which matches them against the queued note times within a tolerance. Hits build a
 * combo that is capped at 10, misses reset it, and the run's score is written to PlayerPrefs under
 * "lvl" plus the level number.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
public class Game : MonoBehaviour
{
    /// <summary>
    /// Timed prompt shown during level 1 only: alarm is the number of seconds after the run starts,
    /// and ready is cleared once the prompt has been shown so it fires once per run.
    /// </summary>
    [Serializable]
    public class AlarmText
    {
        public GameObject textToShow;
        public float alarm;
        public bool ready;
    }
    /// <summary>
    /// Single instance
    /// </summary>
    public static Game instance;
    public Material mat;
    public Note notePrefab;


    



    
    private string musiqueFilename;
    public AudioClip menuClip;
    public AudioClip[] clips;
    public AudioSource audioSource;
    public GameObject ball;
    public MeshRenderer ballMesh;
    public Text textScore;
    public Text textScoring;
    public Text textCombo;
    public Toggle toggleTutorial;
    public Toggle toggleReal;
    public Toggle toggleInfinite;
    public GameObject win;
    public GameObject lose;
    public GameObject startingButton;
    public AlarmText[] alarms;
    /// <summary>
    /// Replaced by the chart's bpm in Starting before any timing uses it.
    /// </summary>
    private float number_quarts_de_mesure_per_minute = 0.1f;
    private int nbNote;
    private int nbMesure;
    private float duree_note_in_second;
    /// <summary>
    /// The duree mesure in second.
    /// </summary>
    private float duree_mesure_in_second;
    /// <summary>
    /// The start time.
    /// </summary>
    private float startTime;
    /// <summary>
    /// Le combo actuelle
    /// </summary>
    private int combo = 1;
    private int score;
    private int comboTotal;
    /// <summary>
    /// La position initale
    /// </summary>
    private float sens = -1;
    private float sensBall = -1;
    /// <summary>
    /// Delay
    /// </summary>
    private float delay = 1.9f;
    /// <summary>
    /// Le decallage de la balle pour le mouvement.
    /// </summary>
    private float decallageBallMove = -0.2f;
    public int modeTuto;
    /// <summary>
    /// Times (in Time.time) at which the ball should move, in spawn order; Update only ever checks
    /// the front entry.
    /// </summary>
    private List<float> movingTimeBall = new List<float>();
    /// <summary>
    /// Times at which each spawned note is due to be hit, in spawn order; CheckWin searches it and
    /// removes entries when they are hit.
    /// </summary>
    private List<float> movingTimeNote = new List<float>();
    /// <summary>
    /// The tolerance to detect the ball and the note.
    /// </summary>
    private float tolerance = 0.3f;
    /// <summary>
    /// Song Parser.
    /// </summary>
    private SongParser m_songParser;
    /// <summary>
    /// The note data.
    /// </summary>
    private SongParser.NoteData m_noteData;
    /// <summary>
    /// The music.
    /// </summary>
    private SongParser.Metadata m_metadata;
    /// <summary>
    /// The decallage between the song and the real song.
    /// </summary>
    private float decallage;
    /// <summary>
    /// The menu State.
    /// </summary>
    public GameObject stateMenu;
    /// <summary>
    /// The play State
    /// </summary>
    public GameObject statePlay;
    /// <summary>
    /// The choose state.
    /// </summary>
    public GameObject stateChoose;
    /// <summary>
    /// The score state.
    /// </summary>
    public GameObject stateScore;
    /// <summary>
    /// The play bar state.
    /// </summary>
    public GameObject statePlayBar;
    /// <summary>
    /// The score in choose.
    /// </summary>
    public Text score1;
    public Text score2;
    public Text score3;
    public Text score4;
    /// <summary>
    /// Current level
    /// </summary>
    private int level = -1;
    private float alarmGetReady;
    private float alarmMoveInRythm;
    private float alarmTime1;
    private float alarmTime2;
    private float alarmTime3;
    private float alarmTime4;
    private float alarmTime5;
    private float timeDecal;
    private float timer;

    /// <summary>
    /// Pending player move: -1 none, 1 plain move, 2 move with the ball; set by MoveBall and reset
    /// after Update handles it.
    /// </summary>
    private int newMoveBall = -1;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// startTime -1 marks that no run is in progress, which makes Update skip all gameplay.
    /// </summary>
    private void Start()
    {
        audioSource.clip = menuClip;
        audioSource.Play();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        startTime = -1;
        stateMenu.SetActive(true);
        stateChoose.SetActive(false);
        statePlay.SetActive(false);
        stateScore.SetActive(false);
        statePlayBar.SetActive(false);
        lose.SetActive(false);
        win.SetActive(false);
        RefreshChoose();
        // Mode 1 is the default when nothing has been saved yet; the three toggles mirror modes 1,
        // 2 and 3.
        modeTuto = PlayerPrefs.GetInt("tuto", 1);
        toggleTutorial.isOn = modeTuto == 1;
        toggleInfinite.isOn = modeTuto == 2;
        toggleReal.isOn = modeTuto == 3;
    }
    /// <summary>
    /// Shows the score last saved for each of the four levels, or 0 if none has been saved.
    /// </summary>
    private void RefreshChoose()
    {
        score1.text = "Score " + PlayerPrefs.GetInt("lvl1", 0);
        score2.text = "Score " + PlayerPrefs.GetInt("lvl2", 0);
        score3.text = "Score " + PlayerPrefs.GetInt("lvl3", 0);
        score4.text = "Score " + PlayerPrefs.GetInt("lvl4", 0);
    }
    public void OnClickStartAll()
    {
        Debug.Log("OnClickStartAll()");
        stateMenu.SetActive(false);
        stateChoose.SetActive(true);
        statePlay.SetActive(false);
        stateScore.SetActive(false);
        statePlayBar.SetActive(false);
        startTime = -1;
    }
    /// <summary>
    /// Only levels 1 to 4 map to a chart file, and the same number also selects clips[level - 1] in
    /// Starting, so the chart and audio arrays have to stay aligned.
    /// </summary>
    public void OnClickStart(int level)
    {
        this.m_songParser = new SongParser();
        this.level = level;
        switch (level)
        {
            case 1:
                {
                    this.m_metadata = this.m_songParser.Parse(Application.persistentDataPath + "/Butterfly.sm");
                    break;
                }
            case 2:
                {
                    this.m_metadata = this.m_songParser.Parse(Application.persistentDataPath + "/KUNG FU FIGHTING.sm");                                        
                    break;
                }
            case 3:
                {
                    this.m_metadata = this.m_songParser.Parse(Application.persistentDataPath + "/Spaceman.sm");
                    break;
                }
            case 4:
                {
                    this.m_metadata = this.m_songParser.Parse(Application.persistentDataPath + "/dragyoudown.sm");                    
                    break;
                }
        }
        this.Starting();
    }
    /// <summary>
    /// Uses the first difficulty whose bars is not null, in the order easy, medium, hard,
    /// challenge, beginner; if every one is null, Update ends the run on its first timed frame.
    /// </summary>
    private void Starting()
    {
        stateMenu.SetActive(false);
        stateChoose.SetActive(false);
        statePlay.SetActive(true);
        statePlayBar.SetActive(true);
        stateScore.SetActive(false);
        this.m_noteData = this.m_metadata.easy;
        if (this.m_noteData.bars == null)
        {
            this.m_noteData = this.m_metadata.medium;
        }
        if (this.m_noteData.bars == null)
        {
            this.m_noteData = this.m_metadata.hard;
        }
        if (this.m_noteData.bars == null)
        {
            this.m_noteData = this.m_metadata.challenge;
        }
        if (this.m_noteData.bars == null)
        {
            this.m_noteData = this.m_metadata.beginner;
        }
        this.decallage = this.m_metadata.offset;
        this.number_quarts_de_mesure_per_minute = this.m_metadata.bpm;
        Debug.Log("number_quarts_de_mesure_per_minute=" + this.number_quarts_de_mesure_per_minute);
        // Seconds per beat and per 4-beat measure, for example bpm 120 gives 0.5 s per beat and 2
        // s per measure.
        this.duree_note_in_second = 60.0f / this.number_quarts_de_mesure_per_minute;
        Debug.Log("duree_note_in_second=" + this.duree_note_in_second);
        this.duree_mesure_in_second = this.duree_note_in_second * 4;
        Debug.Log("duree_mesure_in_second=" + this.duree_mesure_in_second);
        this.startTime = Time.time;
        audioSource.clip = clips[level - 1];
        audioSource.Play();
        foreach (var alarm in alarms)
        {
            // Alarm prompts are re-armed only for level 1, the one level whose Update shows them.
            alarm.ready = level == 1;
            alarm.textToShow.SetActive(false);
        }        
        // -1 makes the first measure and the first subdivision count as new in Update.
        nbMesure = -1;
        nbNote = -1;
        this.score = 0;
        combo = 1;
        comboTotal = 0;
    }
    void Update()
    {
        // Every 5 seconds, picks a new random drift for the material's _Moving property, with x
        // fixed at 0.05 and y between -0.05 and 0.05.
        if(timer < Time.time)
        {
            timer = Time.time + 5;
            var target = new Vector4(0.05f, UnityEngine.Random.Range(-0.05f, 0.05f));
            mat.SetColor("_Moving", target);
        }

        // No run is active: Escape quits from the menu or goes back to the menu from level choice.
        if (this.startTime < 0)
        {
            if (Input.GetKey(KeyCode.Escape) && this.stateMenu.activeInHierarchy)
            {
                Application.Quit();
            }
            else if (Input.GetKey(KeyCode.Escape) && this.stateChoose.activeInHierarchy)
            {
                stateMenu.SetActive(true);
                stateChoose.SetActive(false);
                statePlay.SetActive(false);
                stateScore.SetActive(false);
                statePlayBar.SetActive(false);
            }
            return;
        }
        var deltaTimeActuel = Time.time - this.startTime;

        // Mode 1 shows the ball only during the first 30 seconds; modes 2 and 3 always show it.
        if(deltaTimeActuel < 30 || modeTuto > 1)
        {
            this.ballMesh.enabled = true;
        }
        else
        {
            this.ballMesh.enabled = false;
        }
        // Escape during a run ends it, as reaching the end of the chart does, saving the score and
        // going back to the menu music.
        if (Input.GetKey(KeyCode.Escape))
        {
            stateMenu.SetActive(false);
            stateChoose.SetActive(false);
            statePlay.SetActive(false);
            stateScore.SetActive(true);
            statePlayBar.SetActive(true);
            Debug.Log("SetInt(lvl" + level + ", " + score + ");");
            PlayerPrefs.SetInt("lvl" + level, score);            
            RefreshChoose();
            audioSource.Stop();
            audioSource.clip = menuClip;
            audioSource.Play();
            startTime = -1;
            return;
        }
        if(level == 1)
        {
            foreach(var alarm in alarms)
            {
                if(alarm.ready && alarm.alarm < deltaTimeActuel)
                {
                    alarm.textToShow.SetActive(true);
                    alarm.ready = false;
                    alarm.textToShow.transform.localScale = Vector3.one;
                    iTween.ScaleTo(alarm.textToShow, Vector3.one * 1.4f, 10);
                }
            }
        }
        // The chart offset shifts elapsed time onto the chart's timeline. Because the int cast
        // truncates toward zero, only a fakeTime a full measure or more below zero returns early.
        var fakeTime = deltaTimeActuel + this.decallage;
        var currentMesureNumber = (int)(fakeTime / this.duree_mesure_in_second);
        if(currentMesureNumber < 0)
        {
            return;
        }
        // Entering a new measure resets nbNote so its first subdivision can fire.
        if (currentMesureNumber > nbMesure)
        {
            nbMesure = currentMesureNumber;
            nbNote = -1;
        }
        if (this.m_noteData.bars == null || currentMesureNumber >= this.m_noteData.bars.Count)
        {
            stateMenu.SetActive(false);
            stateChoose.SetActive(false);
            statePlay.SetActive(false);
            stateScore.SetActive(true);
            statePlayBar.SetActive(true);
            Debug.Log("SetInt(lvl" + level + ", " + score + ");");

            PlayerPrefs.SetInt("lvl" + level, score);
            RefreshChoose();
            audioSource.Stop();
            audioSource.clip = menuClip;
            audioSource.Play();
            startTime = -1;
            return;
        }
        
        var currentMesure = this.m_noteData.bars[currentMesureNumber];
        var currentTimeInMes = fakeTime % this.duree_mesure_in_second;
        // Splits the measure into as many equal slots as the bar has rows. For example, with a 2 s
        // measure, 8 rows and 1.3 s into the measure, the slot is (int)(1.3 * 8 / 2) = 5. Only a
        // slot above nbNote fires, so slots passed over in one long frame are never spawned.
        var rythmInMes = (int)(currentTimeInMes * currentMesure.Count / this.duree_mesure_in_second);
        if(rythmInMes > this.nbNote)
        {
            nbNote = rythmInMes;

            var currentNbData = currentMesure[rythmInMes];
            // Later direction checks override earlier ones, so a row with both down and right
            // counts as right (3).
            var currentNb = -1;
            if (currentNbData.down)
            {
                currentNb = 0;
                Debug.Log("DOWN");
            }
            if (currentNbData.up)
            {
                Debug.Log("UP");
                currentNb = 1;
            }
            if (currentNbData.left)
            {
                currentNb = 2;
                Debug.Log("LEFT");
            }
            if (currentNbData.right)
            {
                currentNb = 3;
                Debug.Log("RIGHT");
            }
            if (currentNb >= 0)
            {
                // Notes alternate sides at x = ±1.2, with the x scale mirrored to match. Each
                // note's queued hit time is 1.9 s after spawn and its ball time is 1.7 s after
                // spawn; timeExplode is 1.8 s.
                Note cube = Instantiate(notePrefab, new Vector3(this.sens * 1.2f, 1, 10), Quaternion.identity);
                cube.transform.localScale = new Vector3(-sens * cube.transform.localScale.x, cube.transform.localScale.y, cube.transform.localScale.z);
                cube.timeExplode = this.delay + this.decallageBallMove + 0.1f;
                // Left/right notes get a lighter orange, up/down notes a deeper orange.
                cube.GetComponent<Renderer>().material.SetColor("_Color", currentNb >= 2 ? new Color(1.0f, 0.75f, 0f) : new Color(1.0f, 0.5f, 0f));
                this.sens = -this.sens;
                this.movingTimeNote.Add(Time.time + delay);
                this.movingTimeBall.Add(Time.time + delay + decallageBallMove);
            }
        }
        // In modes 1 and 2 the ball moves by itself at each queued ball time, alternating between
        // x = -2 and x = 2.
        if(this.movingTimeBall.Count > 0 && this.movingTimeBall[0] < Time.time)
        {
            movingTimeBall.RemoveAt(0);
            if(modeTuto <= 2)
            {
                iTween.MoveTo(ball, new Vector3(2.0f * this.sensBall, 2.5f, 0.3f), 0.5f);
                this.sensBall = -this.sensBall;
            }
        }
        if(this.movingTimeBall.Count > 0 && this.movingTimeBall[0] < Time.time)
        {
            iTween.MoveTo(ball, new Vector3(2.0f * this.sensBall, 2.5f, 0.3f), 0.5f);
            movingTimeBall.RemoveAt(0);
            this.sensBall = -this.sensBall;
        }
        // Handles a move recorded by MoveBall; mode 3 moves the ball only on player input.
        if(newMoveBall > 0)
        {
            var idToRemove = CheckWin(newMoveBall == 2);
            
            if (modeTuto > 2)
            {
                iTween.MoveTo(ball, new Vector3(2.0f * this.sensBall, 2.5f, 0.3f), 0.5f);
                this.sensBall = -this.sensBall;
            }
            newMoveBall = -1; 
            if(idToRemove >= 0)
            {
                win.SetActive(true);
                if(comboTotal > 5)
                {
                    textCombo.text = "Combo " + comboTotal;
                }
                else
                {
                    textCombo.text = string.Empty;
                }
                // Removing any running iTween first lets the punch animation restart from scale
                // one on rapid repeats.
                var tween = win.GetComponent<iTween>();
                if (tween != null)
                {
                    DestroyImmediate(tween);
                }
                win.transform.localScale = Vector3.one;
                iTween.PunchScale(win.gameObject, Vector3.one, 0.5f);
                // Each hit adds the current combo and then raises it up to 10, so hits score 1, 2,
                // 3 … and then 10 each; comboTotal has no cap and is shown only above 5.
                score += this.combo;
                combo++;
                comboTotal++;
                if (combo > 10)
                {
                    combo = 10;
                }
                // Removes the note that was hit so it cannot be matched a second time.
                this.movingTimeNote.RemoveAt(idToRemove);
                this.textScoring.text = "Score: " + score;
                this.textScore.text = "Score: " + score;
            }
            else
            {
                // A move with no note in range resets both combo counters and plays the miss
                // animation.
                combo = 1;
                comboTotal = 0;
                textCombo.text = string.Empty;
                lose.SetActive(true);
                var tween = lose.GetComponent<iTween>();
                if (tween != null)
                {
                    DestroyImmediate(tween);
                }
                lose.transform.localScale = Vector3.one;
                iTween.PunchScale(lose.gameObject, Vector3.one, 0.5f);
            }
        }
    }
    /// <summary>
    /// Each toggle saves its mode when on and falls back to mode 1 when off, except the tutorial
    /// toggle, which falls back to mode 2.
    /// </summary>
    public void OnClickTutoMode()
    {
        this.modeTuto = toggleTutorial.isOn ? 1 : 2;
        PlayerPrefs.SetInt("tuto", modeTuto);
    }
    public void OnClickTutoInfinite()
    {
        this.modeTuto = toggleInfinite.isOn ? 2 : 1;
        PlayerPrefs.SetInt("tuto", modeTuto);
    }
    public void OnClickRealMode()
    {
        this.modeTuto = toggleReal.isOn ? 3 : 1;
        PlayerPrefs.SetInt("tuto", modeTuto);
    }
    /// <summary>
    /// Only records the move; the next Update passes it to CheckWin.
    /// </summary>
    public void MoveBall(bool useBall)
    {
        this.newMoveBall = useBall ? 2 : 1;
    }
    /// <summary>
    /// Returns the index in movingTimeNote of the note nearest to now, or -1 if the nearest one is
    /// 0.3 s or more away. A move with the ball is compared against the hit time plus 0.5 s. For
    /// example, with a note due at 10.0 and the move at 10.2, the difference is 0.2, which is a
    /// hit; with the ball it is |10.5 - 10.2| = 0.3, which is a miss.
    /// </summary>
    private int CheckWin(bool useBall)
    {
        if(this.movingTimeNote.Count <= 0)
        {
            return -1;
        }
        // Notes more than 5 s past their hit time are dropped first so the search stays short.
        while (this.movingTimeNote.Count > 0 && this.movingTimeNote[0] < Time.time - 5) 
        {
            this.movingTimeNote.RemoveAt(0);
        }
        var min = 100.0f;
        var id = -1;
        for (var i = 0; i < this.movingTimeNote.Count; i++)
        {
            var a = Mathf.Abs(this.movingTimeNote[i] + (useBall ? 0.5f : 0.0f) - Time.time);
            if (a < min)
            {
                id = i;
                min = a;
            }
        }
        if (min < this.tolerance)
        {
            return id;
        }
        return -1;
    }
}
