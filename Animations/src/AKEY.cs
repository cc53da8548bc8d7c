/*
 * Caches Animator hash ids for the parameter, trigger and state names used by the animations, so
 * callers pass an int to Animator methods instead of hashing a string on each call. Init fills the
 * fields in one pass, and Buttons_Allowed starts at -1 to mark that Init has not run yet. Until
 * Init runs, every field except Buttons_Allowed and Stand_From_Bench reads 0. Init must therefore
 * run before any code uses these ids to set parameters or compare states.
 */
using UnityEngine;

public class AKEY {
  /// <summary>
  /// Starts at -1 so Init can tell it has not run yet; Init then overwrites it with the real hash
  /// of its name.
  /// </summary>
  public static int Buttons_Allowed = -1;
  public static int Input_Prompt_Allowed;
  public static int Close_Menu;
  public static int HUD_Allowed;
  public static int Island_Names_Allowed;
  public static int show;
  public static int Visible;
  public static int Title_Card_Visible;
  public static int Main_Menu_Visible;
  /// <summary>
  /// Lowercase to match the animator parameter of the same spelling; PieceAnimationHelper.Reset
  /// writes 1 to it through this id.
  /// </summary>
  public static int speed;
  public static int Normal;
  public static int Highlighted;
  public static int NormalWobble;
  public static int Pressed;
  public static int Priority;
  public static int Show_Prompt;
  public static int Dance_Mode;
  public static int Idle;
  public static int SitIdle;
  public static int Moving;
  public static int Sitting;
  public static int Performing_L;
  public static int Performing_R;
  public static int Climbing_L;
  public static int Climbing_R;
  public static int Falling_L;
  public static int Falling_R;
  public static int Exiting_Postbox;
  public static int Grabbing_Trophy;
  public static int Pocketing_Trophy;
  public static int Raising_Trophy;
  public static int Balancing;
  public static int Peeking_L;
  public static int Peeking_R;
  public static int Sleeping;
  public static int Grabbing_Bag;
  public static int Taking_Popcorn;
  public static int Turning_To_Sit_On_Bench;
  public static int Sitting_On_Bench;
  public static int Climb;
  public static int Fall;
  public static int Chop;
  public static int Push_High;
  public static int Push_Low;
  public static int Sit;
  public static int Stand;
  public static int Wave;
  public static int Grab_Trophy;
  public static int Pocket_Trophy;
  public static int Enter_Postbox;
  public static int Kick;
  public static int Inspect;
  public static int Balance;
  public static int Hug;
  public static int Pour_Coffee;
  public static int Grab_Popcorn;
  public static int Peek;
  public static int Wake;
  public static int Sit_On_Bench;
  /// <summary>
  /// The only field hashed by the static initializer, so it holds its real value even before Init;
  /// Init later assigns the same hash again.
  /// </summary>
  public static int Stand_From_Bench = Animator.StringToHash("Stand From Bench");
  /// <summary>
  /// Safe to call repeatedly: after the first run the guard below costs one comparison and changes
  /// nothing.
  /// </summary>
  public static void Init() {
    // Only the sentinel is checked, so if Buttons_Allowed were ever set back to -1, the next call
    // would rehash every field.
    if (AKEY.Buttons_Allowed == -1) {
      AKEY.Buttons_Allowed = Animator.StringToHash("Buttons Allowed");
      AKEY.Input_Prompt_Allowed = Animator.StringToHash("Input Prompt Allowed");
      AKEY.Close_Menu = Animator.StringToHash("Close Menu");
      AKEY.HUD_Allowed = Animator.StringToHash("HUD Allowed");
      AKEY.Island_Names_Allowed = Animator.StringToHash("Island Names Allowed");
      // StringToHash is case sensitive, so show and speed must keep their lowercase spelling to
      // match the animator's parameter names.
      AKEY.show = Animator.StringToHash("show");
      AKEY.Visible = Animator.StringToHash("Visible");
      AKEY.Title_Card_Visible = Animator.StringToHash("Title Card Visible");
      AKEY.Main_Menu_Visible = Animator.StringToHash("Main Menu Visible");
      AKEY.speed = Animator.StringToHash("speed");
      AKEY.Normal = Animator.StringToHash("Normal");
      AKEY.Highlighted = Animator.StringToHash("Highlighted");
      AKEY.NormalWobble = Animator.StringToHash("NormalWobble");
      AKEY.Pressed = Animator.StringToHash("Pressed");
      AKEY.Priority = Animator.StringToHash("Priority");
      AKEY.Show_Prompt = Animator.StringToHash("Show Prompt");
      AKEY.Dance_Mode = Animator.StringToHash("Dance Mode");
      AKEY.Moving = Animator.StringToHash("Moving");
      AKEY.Sitting = Animator.StringToHash("Sitting");
      // Each name must match the animator's spelling exactly, including spaces and the trailing L
      // or R. A mismatch still yields a hash, but one that matches no parameter or state.
      AKEY.Performing_L = Animator.StringToHash("Performing L");
      AKEY.Performing_R = Animator.StringToHash("Performing R");
      AKEY.Climbing_L = Animator.StringToHash("Climbing L");
      AKEY.Climbing_R = Animator.StringToHash("Climbing R");
      AKEY.Falling_L = Animator.StringToHash("Falling L");
      AKEY.Falling_R = Animator.StringToHash("Falling R");
      AKEY.Exiting_Postbox = Animator.StringToHash("Exiting Postbox");
      AKEY.Grabbing_Trophy = Animator.StringToHash("Grabbing Trophy");
      AKEY.Pocketing_Trophy = Animator.StringToHash("Pocketing Trophy");
      AKEY.Raising_Trophy = Animator.StringToHash("Raising Trophy");
      AKEY.Balancing = Animator.StringToHash("Balancing");
      AKEY.Peeking_L = Animator.StringToHash("Peeking L");
      AKEY.Peeking_R = Animator.StringToHash("Peeking R");
      AKEY.Sleeping = Animator.StringToHash("Sleeping");
      AKEY.Grabbing_Bag = Animator.StringToHash("Grabbing Bag");
      AKEY.Taking_Popcorn = Animator.StringToHash("Taking Popcorn");
      AKEY.Turning_To_Sit_On_Bench = Animator.StringToHash("Turning To Sit On Bench");
      AKEY.Sitting_On_Bench = Animator.StringToHash("Sitting On Bench");
      AKEY.Climb = Animator.StringToHash("Climb");
      AKEY.Fall = Animator.StringToHash("Fall");
      AKEY.Chop = Animator.StringToHash("Chop");
      AKEY.Push_High = Animator.StringToHash("Push High");
      AKEY.Push_Low = Animator.StringToHash("Push Low");
      AKEY.Sit = Animator.StringToHash("Sit");
      AKEY.Stand = Animator.StringToHash("Stand");
      AKEY.Wave = Animator.StringToHash("Wave");
      AKEY.Grab_Trophy = Animator.StringToHash("Grab Trophy");
      AKEY.Pocket_Trophy = Animator.StringToHash("Pocket Trophy");
      AKEY.Enter_Postbox = Animator.StringToHash("Enter Postbox");
      AKEY.Kick = Animator.StringToHash("Kick");
      AKEY.Inspect = Animator.StringToHash("Inspect");
      AKEY.Balance = Animator.StringToHash("Balance");
      AKEY.Hug = Animator.StringToHash("Hug");
      AKEY.Pour_Coffee = Animator.StringToHash("Pour Coffee");
      AKEY.Grab_Popcorn = Animator.StringToHash("Grab Popcorn");
      AKEY.Peek = Animator.StringToHash("Peek");
      AKEY.Wake = Animator.StringToHash("Wake");
      AKEY.Sit_On_Bench = Animator.StringToHash("Sit On Bench");
      AKEY.Stand_From_Bench = Animator.StringToHash("Stand From Bench");
      // Idle and SitIdle are assigned last. The order inside this block does not matter, because
      // each assignment is independent of the others.
      AKEY.Idle = Animator.StringToHash("Idle");
      AKEY.SitIdle = Animator.StringToHash("SitIdle");
    }
  }
}
