/*
 * Shows a single button that pauses a playing movie, resumes a paused one, or otherwise restarts
 * it from the start, and logs each time the movie finishes.
 */
using UnityEngine;

[RequireComponent (typeof(MobileMovieTexture))]
public class TestMobileTexture : MonoBehaviour {
    MobileMovieTexture mmt;

    void Awake () {
	mmt = GetComponent<MobileMovieTexture>();
	mmt.onFinished += MOVIE_FINISHED; //add observer for when movie finished
    }

    void MOVIE_FINISHED(MobileMovieTexture mmt) { //observer receives the event
	Debug.Log(mmt.movieName + " has finished ");
    }

    void OnGUI() {
	if (GUI.Button(new Rect(0,0,100,100), (mmt.isPlaying == true)?"Pause":"Play")) {
		if (mmt.isPlaying) {
			mmt.pause = true;
		} else if (mmt.pause) {
			mmt.pause = false;
        } else {
            mmt.Play();
        }
	}
    }
}
