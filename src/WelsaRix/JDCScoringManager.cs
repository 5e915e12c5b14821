 /*
  * Scores dance moves through a native scoring library. JDCScoringManager keeps one wrapper per
  * song id: Load creates it on first use and loads a move's classifier from downloaded content,
  * and ScoreMove hands buffered move samples to the native scorer and returns its ScoreResult.
  * Close closes scoring for a song that has a wrapper. Load must come before ScoreMove for a song,
  * since ScoreMove indexes the dictionary directly and throws KeyNotFoundException for an unknown
  * song id.
  */
 using System;
 using System.Collections.Generic;
 using UnityEngine;

namespace WelsaRix
{
public class JDCScoringManager : Manager {
    private static JDCScoringManager s_instance;

    private Dictionary<string, JDCScoringWrapper> _scorings;

    public JDCScoringManager () {
    }

    public override void Init () {
        if (s_instance != null) return;
        s_instance = this;
        _scorings = new Dictionary<string, JDCScoringWrapper>();
    }

    public static JDCScoringManager Instance {
        get {
            return s_instance;
        }
    }

    /// <summary>
    /// Always returns true. A repeated song id reuses its wrapper and loads the named move's
    /// classifier through it.
    /// </summary>
    public bool Load (string songId, string moveName) {
        if (!_scorings.ContainsKey (songId)) {
            _scorings.Add (songId, new JDCScoringWrapper ());
        }

        JDCScoringWrapper wrapper = _scorings[songId];

        wrapper.loadClassifier(songId, moveName);

        return true;
    }

    public ScoreResult ScoreMove (string songId, string moveName, double startTime, int duration, List<BufferedMove> moveData) {

        JDCScoringWrapper wrapper = _scorings[songId];
        return wrapper.scoreMoveWrapper(moveName, startTime, duration, moveData);
    }

    /// <summary>
    /// Returns true when the song has no wrapper and otherwise the native close result; the wrapper
    /// stays in the dictionary.
    /// </summary>
    public bool Close (string songId) {
        JDCScoringWrapper wrapper;
        if (_scorings.TryGetValue (songId, out wrapper)) {
            Debug.Log ("=v= close score songid = " + songId);
            return wrapper.CloseScore ();
        }
        return true;
    }

}

public class JDCScoringWrapper : MonoBehaviour {

    [System.Runtime.InteropServices.DllImport("jdScoring")]
    private static extern bool load([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] move, int moveLength, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] source, int sourceLength);

    [System.Runtime.InteropServices.DllImport("jdScoring")]
    private static extern void scoreMove([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] move, int moveLength, double startTime, int duration, BufferedMove[] moveBuf, int bufLen, ref ScoreResult info);
    
    [System.Runtime.InteropServices.DllImport ("jdScoring")]
    private static extern bool closeScoreWrapper ();
    
    /// <summary>
    /// Reads the classifier bytes for this song and move and passes them, with the move name's
    /// bytes, to the native loader; the result is only logged.
    /// </summary>
    public void loadClassifier (string songName, string moveName) {
        byte[] srcBuf = DownloadContentManager.Instance.LoadBinaryResource(BasicFunc.getSongClassfierSource(songName, moveName));
        bool ret = load(System.Text.Encoding.Default.GetBytes (moveName), moveName.Length, srcBuf, srcBuf.Length);
        Debug.Log("read reuslt = " + ret + " length = " + srcBuf.Length);
    }
    
   /// <summary>
   /// Copies the list into an array for marshalling, then calls the native scorer under a lock on
   /// this wrapper, so only one call per wrapper runs at a time. The native side fills the result
   /// through the ref argument.
   /// </summary>
   public ScoreResult scoreMoveWrapper (string moveName, double startTime, int duration, List<BufferedMove> moves) {

        ScoreResult scoreResult = new ScoreResult();

        BufferedMove[] buf = new BufferedMove[moves.Count];
        for (int i = 0; i < moves.Count; i++) {
            buf[i] = moves[i];
        }
        lock (this) {
                                                       
            scoreMove (System.Text.Encoding.Default.GetBytes (moveName), moveName.Length, startTime, duration, buf, moves.Count, ref scoreResult);
        }

        Debug.Log (scoreResult.rawScore + " " + scoreResult.energyAmount + " " + scoreResult.energyFactor + " " + scoreResult.rating + " moveCount[" + moves.Count + "].");
        return scoreResult;
    }

    public bool CloseScore () {
        Debug.Log ("closeScore");
        return closeScoreWrapper ();
    }
}
}
