/*
 * Opens and closes the achievements panel by playing one "Show" clip forward or backward. When
 * OnStart runs while the panel is closing, it asks UIPrimeController to hide the panel.
 */
using UnityEngine;

public class AchievementsPanelAnimator : MonoBehaviour {
    public Animator animator;

    [System.NonSerialized]
    public bool isShowing;

    public void Show(){
        isShowing = true;
        animator.SetFloat("SpeedM",1);
        animator.Play("Show",0,0);
    }

    public void Hide(){
        isShowing = false;
        animator.SetFloat("SpeedM",-1);
        // Speed -1 starting at time 1 plays the same clip in reverse, from its last frame.
        animator.Play("Show",0,1);
    }
  
    public void OnStart(){
        if(!isShowing){
            Singleton<UIPrimeController>.I.ShowAchievementsPanel(false);
        }
    }
     
    public void OnEnd(){
        
    }
    
    // Update is called once per frame
    void Update () {
		
	}
}
