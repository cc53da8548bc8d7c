/*
 * Shows a villager's conversation one line at a time in pooled speech bubbles that reveal their
 * text over time. ShowConversation records the conversation and turns the villager toward the
 * player. Update waits until the villager is ready and shows the first line, then forwards any key
 * or left click to Interact. Interact either completes the typing or closes the bubble and opens
 * the next line, returning to gameplay after the last one. Closed bubbles are unsubscribed and
 * released to the pool, moving the player abandons the conversation, and LateUpdate keeps every
 * open bubble at the villager's screen position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConversationBubble : MonoBehaviour
{
	public delegate void ConversationBubbleEvent(ConversationBubble conversationBubble);

	enum State
	{
		Idle,
		AnimatingCharactersIn,
		AnimatingCharactersOut
	}

	public Animator animator;

	public TMPro.TextMeshProUGUI text;

	public ConversationBubbleEvent onClosed;

	public SoundLibrary sounds;

	private State state;

	/// <summary>
	/// This count and timeOnStateStart anchor the reveal, so the visible count is computed from
	/// elapsed time rather than accumulated frame by frame.
	/// </summary>
	private int charactersVisibleOnStateStart;

	private float timeOnStateStart;

	public float charactersPerSecond;

	void OnEnable()
	{
		text.maxVisibleCharacters = 0;
	}

	void Update()
	{
        switch(state)
        {
        	case State.AnimatingCharactersIn: UpdateAnimatingCharactersIn(); break;
        	case State.AnimatingCharactersOut: UpdateAnimatingCharactersOut(); break;
        }
	}

	private void UpdateAnimatingCharactersIn()
	{
		// Example: from 0 at 30 characters per second, 0.5 s later RoundToInt(15) shows 15
		// characters; the check below stops it at the text length.
		text.maxVisibleCharacters = Mathf.RoundToInt(charactersVisibleOnStateStart + (Time.time - timeOnStateStart) * charactersPerSecond);

		if (text.maxVisibleCharacters >= text.text.Length)
		{
			text.maxVisibleCharacters = text.text.Length;
			state = State.Idle;

			// The End parameter goes to 1 whenever the reveal stops (here, in SkipToTheEnd and in
			// Close) and back to 0 when a new reveal starts.
			sounds.conversing.SetParameter("End", 1);
		}
	}

	private void UpdateAnimatingCharactersOut()
	{
		// Counts down at the same rate from however many characters were visible when hiding
		// began.
		text.maxVisibleCharacters = Mathf.RoundToInt(charactersVisibleOnStateStart - (Time.time - timeOnStateStart) * charactersPerSecond);

		if (text.maxVisibleCharacters <= 0)
		{
			text.maxVisibleCharacters = 0;
			state = State.Idle;
		}
	}

	void AnimateCharactersIn()
	{
		state = State.AnimatingCharactersIn;
		// Starts from the currently visible count, so a reveal begun part-way continues rather
		// than restarting from zero.
		charactersVisibleOnStateStart = text.maxVisibleCharacters;
		timeOnStateStart = Time.time;

		// Stop then Play restarts the typing sound from the beginning even if it was still
		// playing.
		sounds.conversing.Stop();
		sounds.conversing.Play();
		sounds.conversing.SetParameter("End", 0);
	}

	void AnimateCharactersOut()
	{
		state = State.AnimatingCharactersOut;
		charactersVisibleOnStateStart = text.maxVisibleCharacters;
		timeOnStateStart = Time.time;
	}

	public bool IsAnimatingIn()
	{
		return state == State.AnimatingCharactersIn;
	}

	public void SkipToTheEnd()
	{
		state = State.Idle;
		text.maxVisibleCharacters = text.text.Length;
		sounds.conversing.SetParameter("End", 1);
	}

	public void Close()
	{
		// Only triggers the animator; onClosed fires later, from Closed.
		animator.SetTrigger("Close");
		sounds.conversing.SetParameter("End", 1);
	}

	void Closed()
	{
		onClosed?.Invoke(this);
	}
}

[System.Serializable]
public class ConversationBubblePool : GameObjectPool<ConversationBubble> {}

public class ConversationMode : MonoBehaviour
{
	[SerializeField] Simulator simulator;
	[SerializeField] Localization.Strings strings;
	[SerializeField] ConversationBubblePool conversationBubblePool;

	List<ConversationBubble> conversationBubbles;

	ConversationBubble activeConversationBubble;
	Villager activeVillager;

	Localization.Conversation activeConversation;
	/// <summary>
	/// Index of the next line to show. At 0 the first line has not been shown yet, and Update shows
	/// it once the villager is ready.
	/// </summary>
	int activeLineIndex;

	void OnEnable()
	{
		conversationBubbles = new List<ConversationBubble>();
		Events.playerMoved += OnPlayerMoved;
	}

	void OnDisable()
	{
		// Each bubble is unsubscribed before release, so one reused from the pool no longer calls
		// OnConversationBubbleClosed here.
		foreach (var conversationBubble in conversationBubbles)
        {
            conversationBubble.onClosed -= OnConversationBubbleClosed;
            conversationBubblePool.Release(conversationBubble);
        	
    	}			
			
		conversationBubbles.Clear();

		Events.playerMoved -= OnPlayerMoved;
	}

	public void ShowConversation(Villager villager, Localization.Conversation conversation)
	{
		activeConversation = conversation;
		activeLineIndex = 0;

		if (activeVillager != villager)
		{
			activeVillager = villager;

			// Look at player.
			activeVillager.EnterConversation(Vector3.SignedAngle(
				villager.transform.forward, 
				simulator.player.position.AtWater().ToVector3() - villager.position.AtWater().ToVector3(), 
				Vector3.up
			));
		}
		else
		{
			activeVillager.Flourish();
		}
	}

	/// <summary>
	/// Expects an open bubble. While it is still typing, the call only completes the text.
	/// Otherwise it closes the bubble and opens the next line, or ends the conversation and sets
	/// the game state to Gameplay.
	/// </summary>
	public void Interact()
	{
		// Skip if still animating.
		if (activeConversationBubble.IsAnimatingIn())
		{
			activeConversationBubble.SkipToTheEnd();
			return;
		}

		// Close current bubble.
		activeConversationBubble.Close();

		// Output next line.
		if (activeLineIndex < activeConversation.lines.Count)
		{
			ShowBubble(activeLineIndex);
			activeLineIndex++;

			activeVillager.Flourish();
		}
		else
		{
			// End conversation.
			activeConversation = null;
			activeConversationBubble = null;

			GameState.Set(GameState.Gameplay);
		}
	}

	void Update()
	{
		if (activeConversation == null)
			return;

		if (activeVillager == null || !activeVillager.ReadyToTalk())
			return;

		// Show first line.
		if (activeLineIndex == 0)
		{
			ShowBubble(0);
			activeLineIndex++;
		}

		// Interact.
		else if (UnityEngine.Input.anyKeyDown || UnityEngine.Input.GetMouseButtonDown(0))
		{
			Interact();
		}
	}

	void LateUpdate()
	{
		UpdateConversationBubblePositions();
	}

	void UpdateConversationBubblePositions()
	{
		if (activeVillager == null)
			return;

		// Anchors bubbles a quarter of the villager's height above its position, in screen space.
		// Every open bubble shares this point, including ones still playing their close animation.
		var screenPoint = GameplayCamera.MainCamera.WorldToScreenPoint(activeVillager.transform.position + activeVillager.height * Vector3.up * 0.25f);

		foreach (var conversationBubble in conversationBubbles)
		{
			conversationBubble.transform.position = screenPoint;
		}
	}

	void ShowBubble(int index)
	{
		// The first and last flags drive the animator; a one-line conversation sets both.
		ShowBubble(
			activeConversation.lines[index],
			index == 0,
			index == activeConversation.lines.Count - 1
		);
	}

	void ShowBubble(Localization.Conversation.Line line, bool first, bool last)
	{
		// Falls back to the raw line id when no string is found.
		var text = strings.Get(line.id, "en");
		if (text == null)
			text = line.id;

		activeConversationBubble = conversationBubblePool.Get();
		activeConversationBubble.transform.SetParent(transform);
		activeConversationBubble.text.text = text;
		activeConversationBubble.animator.SetBool("First", first);
		activeConversationBubble.animator.SetBool("Last", last);

		if (first)
		{
			// Only the first bubble jumps straight to the In (First) state; later bubbles start in
			// the animator's default state.
			activeConversationBubble.animator.Play("In (First)");
		}

		activeConversationBubble.onClosed += OnConversationBubbleClosed;

		conversationBubbles.Add(activeConversationBubble);
	}

	void OnConversationBubbleClosed(ConversationBubble conversationBubble)
	{
		conversationBubble.onClosed -= OnConversationBubbleClosed;
		conversationBubbles.Remove(conversationBubble);
		conversationBubblePool.Release(conversationBubble);
	}

	/// <summary>
	/// Leaves the game state unchanged: it drops the conversation, closes the open bubble and lets
	/// the villager leave the conversation.
	/// </summary>
	void OnPlayerMoved()
	{
		if (activeConversation != null)
		{
			activeConversation = null;
		}

		if (activeConversationBubble != null)
			activeConversationBubble.Close();

		if (activeVillager != null)
		{
			activeVillager.ExitConversation();
			activeVillager = null;
		}
	}
}
