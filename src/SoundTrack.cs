/*
 * Plays the game's music and ambient sound from one object that persists across scene loads, and
 * also plays one-shot notification and effect sounds. It keeps two layered channels, main and
 * background. Public methods only choose a channel's current AudioSource and a transition mode.
 * Update then calls updateChannel every frame, which fades, cuts or queues the channel's other
 * sources against the current one and destroys the ones it has finished with. A channel can hold
 * several sources at once, for example one fading in while older ones fade out. The static mute
 * flags are applied to every channel source on each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundTrack : MonoBehaviour {
	public AudioClip main_intro, menu, nuke, sea, wind, nature, street, factory, airport, crow, raid, bells, explosion, doorbell, gong, alarm, message;

	/** Loops */
	public AudioClip loop_win, loop_lose;

	/// <summary>
	/// Every entry is an AudioSource component added to this GameObject. The lists are created in
	/// Start, so any play method that adds to them needs Start to have run first.
	/// </summary>
	private BetterList<AudioSource> m_ch_main, m_ch_background;
	/// <summary>
	/// The source each channel is moving toward. When it is null, every source in that channel is
	/// treated as outgoing, which is how stopMain and stopBackground silence a channel.
	/// </summary>
	private AudioSource m_current_main_source, m_current_background_source;
	/// <summary>
	/// Read by updateChannel and set back to None once a Cut or Queue has started its source.
	/// </summary>
	private SoundTransition m_main_transition, m_background_transition;

	/// <summary>
	/// These flags are static, so mute settings outlive any single instance. Background mute also
	/// blocks PlayEffect, and notification mute blocks PlayNotification.
	/// </summary>
	private static bool m_main_mute = false, m_background_mute, m_notifications_mute;
	/// <summary>
	/// Target volume for the current main source. Update eases toward it only while
	/// m_main_change_vol is true, and clears that flag once the volume equals the target.
	/// </summary>
	private float m_main_dest_vol = 1;
	private bool m_main_change_vol = false;

	private static SoundTrack m_instance;
	
	public static SoundTrack instance { get { return m_instance; } }
	
	/**
	 * Private methods below.
	 */

	void Start ()
	{
		// Only the first instance is kept. Any later copy destroys its whole GameObject before
		// registering or creating lists.
		if (m_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		m_instance = this;
		DontDestroyOnLoad(this.transform.gameObject);
		m_ch_main = new BetterList<AudioSource>();
		m_ch_background = new BetterList<AudioSource>();
	}
	
	void Update ()
	{
		updateChannel(m_ch_main, ref m_current_main_source, ref m_main_transition, m_main_mute);
		updateChannel(m_ch_background, ref m_current_background_source, ref m_background_transition, m_background_mute);
		
		if (m_main_change_vol && m_current_main_source != null)
		{
			float vol = m_current_main_source.volume;
			if (vol != m_main_dest_vol)
			{
				// The volume closes half the remaining gap per second, scaled by frame time. For
				// example, from 1 toward 0.2 with deltaTime 0.02, the step is (0.2 - 1) * 0.5 *
				// 0.02 = -0.008, giving 0.992.
				vol += (m_main_dest_vol - vol) * 0.5f * Time.deltaTime;
				// Snapping to the target within 0.01 lets the exact-equality test above succeed on
				// the next frame and end the fade.
				if (Mathf.Abs(vol - m_main_dest_vol) < 0.01f)
				{
					m_current_main_source.volume = m_main_dest_vol;
				}
				else
				{
					m_current_main_source.volume = vol;
				}
			}
			else
			{
				m_main_change_vol = false;
			}
		}
	}
	
	void updateChannel (BetterList<AudioSource> channel, ref AudioSource current, ref SoundTransition transition, bool mute)
	{
		if (channel == null)
			return;
		
		float queueLength = 0.0f;
		
		// Each source in this pass uses the mode the frame began with, even after transition is
		// reset midway through the loop. Without the copy, sources visited after the current one
		// could skip a Cut.
		SoundTransition trCopy = transition;
		
		// The loop walks backwards so that RemoveAt(i) only shifts entries that have already been
		// visited.
		for (int i = channel.size - 1; i >= 0; --i)
		{
			// Mute is reapplied every frame, so sources added since the last mute change pick it
			// up.
			channel[i].mute = mute;
			if (channel[i] == current)
			{
				switch (trCopy)
				{
					case SoundTransition.Crossfade:
						if (!channel[i].isPlaying)
							channel[i].Play();
						if (channel[i].volume != 1)
						{
							// The current source fades in linearly, going from 0 to full volume in
							// about one second of frames.
							channel[i].volume += Time.deltaTime;
							if (channel[i].volume >= 1)
							{
								channel[i].volume = 1;
								if (channel.size == 1) // at the end.
									transition = SoundTransition.None;
							}
						}
						break;
						
					case SoundTransition.Cut:
						// The current source starts at full volume on the first frame it is idle,
						// and the transition ends there.
						if (!channel[i].isPlaying)
						{
							channel[i].volume = 1;
							channel[i].Play();
							transition = SoundTransition.None;
						}
						break;
				}
			}
			else
			{
				switch (trCopy)
				{
					case SoundTransition.Crossfade:
						// Other sources fade out by their own volume times frame time, which is
						// roughly exponential. Starting from 1, a source drops below 0.01 after
						// about 4.6 seconds and is then stopped and removed.
						channel[i].volume -= channel[i].volume*Time.deltaTime;
						if (channel[i].volume < 0.01f)
						{
							channel[i].Stop();
							Destroy(channel[i]);
							channel.RemoveAt(i);
						}
						break;
						
					case SoundTransition.Cut:
						// A Cut drops every other source at once, whatever its volume.
						channel[i].Stop();
						Destroy(channel[i]);
						channel.RemoveAt(i);
						break;
						
					case SoundTransition.Queue:
						if (channel[i].isPlaying)
						{
							// The remaining time is the clip length minus the playback position.
							// The longest remaining time among older sources becomes the delay for
							// the queued one. For example, if 3.2 s and 1.5 s are left, the delay
							// is 3.2 s.
							float time_left = channel[i].clip.length - channel[i].time;
							if (time_left > queueLength)
								queueLength = time_left;
							// Turning off looping lets a looping clip end rather than hold the
							// queue open forever.
							channel[i].loop = false;
						}
						else
						{
							Destroy(channel[i]);
							channel.RemoveAt(i);
						}
						break;
				}
			}
			
			// Any source that has stopped is removed, but for the current one waiting in the queue.
			// If it was the current one, the channel is left with no current source and no
			// transition.
			if (channel[i] != null && !channel[i].isPlaying && !(channel[i] == current && trCopy == SoundTransition.Queue))
			{
				if (channel[i] == current)
				{
					current = null;
					transition = SoundTransition.None;
				}
				Destroy(channel[i]);
				channel.RemoveAt(i);
			}
		}
		
		// This runs after the loop, when queueLength covers every older source still playing. The
		// current source is restarted from full volume after that delay, so it begins when the
		// last of them ends.
		if (transition == SoundTransition.Queue)
		{
			current.Stop();
			current.volume = 1;
			current.PlayDelayed(queueLength);
			transition = SoundTransition.None;
		}
	}
	
	/// <returns>The sound.</returns>
	AudioSource playSound(AudioClip clip, float volume)
	{
		// Each call adds a new AudioSource component, removed once its clip has played.
		if (clip != null && volume > 0.01f)
		{
			// These sources never join a channel list, so later mute changes do not reach them.
			// PlayOneShot scales the clip by volume, and the component removes itself after one
			// clip length.
			AudioSource src = gameObject.AddComponent<AudioSource>();
			src.volume = 1;
			src.PlayOneShot(clip, volume);
			Destroy(src, clip.length);
			return src;
		}
		return null;
	}
	
	/**
	 * Public methods below.
	 */

	/// <summary>
	/// Stops the main audio.
	/// </summary>
	/// <param name="fade">If set to <c>true</c> fade out.</param>
	public void stopMain(bool fade = false)
	{
		// The next updateChannel treats every main source as outgoing. Cut removes them at once,
		// and Crossfade fades them out.
		m_current_main_source = null;
		m_main_transition = fade ? SoundTransition.Crossfade : SoundTransition.Cut;
	}

	/// <summary>
	/// Stops the background audio.
	/// </summary>
	/// <param name="fade">If set to <c>true</c> fade out.</param>
	public void stopBackground(bool fade = false)
	{
		m_current_background_source = null;
		m_background_transition = fade ? SoundTransition.Crossfade : SoundTransition.Cut;
	}

	/// <param name="volume">Volume.</param>
	public void mainVolumeFade(float volume)
	{
		m_main_dest_vol = volume;
		m_main_change_vol = true;
	}

	/// <summary>
	/// Plays the field sound.
	/// </summary>
	/// <param name="field">Field.</param>
	public void playFieldSound(MapField field)
	{
		// A null field fades the background out. Sea is checked before mountains, and both are
		// checked before the field type.
		if (field == null) { stopBackground(true); return; }

		if (field.isSea()) playBackgroundCross(sea); // water/sea
		else if (field.isMountains()) playBackgroundCross(wind);
		else
		switch(field.type)
		{
			case FieldType.Sand: playBackgroundCross(wind);
				break;

			case FieldType.Grass:
			case FieldType.Field:
			case FieldType.Forest:
				// The same thresholds are used for every land type: at 0.9 or above the intact
				// sound plays, and from 0.3 up to 0.9 the middle sound plays. For example, a Town
				// at 0.5 gets raid, and Grass at 0.5 gets no sound at all.
				if (field.condition >= 0.9f)
				{
					playBackgroundCross(nature);
				}
				else if (field.condition >= 0.3f)
				{
					playBackgroundCross(null);
				}
				else
				{
					playBackgroundCross(crow); // crow
				}
				break;

			case FieldType.Town:
			case FieldType.City:
				if (field.condition >= 0.9f)
				{
					playBackgroundCross(street);
				}
				else if (field.condition >= 0.3f)
				{
					playBackgroundCross(raid); // raid
				}
				else
				{
					playBackgroundCross(bells); // bells
				}
				break;

			case FieldType.Airport:
				if (field.condition >= 0.9f)
				{
					playBackgroundCross(airport);
				}
				else if (field.condition >= 0.3f)
				{
					playBackgroundCross(raid);
				}
				else
				{
					playBackgroundCross(bells);
				}
				break;

			case FieldType.Factory:
				if (field.condition >= 0.9f)
				{
					playBackgroundCross(factory);
				}
				else if (field.condition >= 0.3f)
				{
					playBackgroundCross(raid);
				}
				else
				{
					playBackgroundCross(bells);
				}
				break;

			default:
			stopBackground(true);
			break;
		}

	}

	/// <summary>
	/// Plays the menu intro.
	/// </summary>
	public void playIntro()
	{
		// The intro plays once, with Cut. Calling enqueueMenu afterwards lets it finish before the
		// menu starts.
		m_current_main_source = (AudioSource)gameObject.AddComponent("AudioSource");
		m_current_main_source.clip = main_intro;
		m_current_main_source.loop = false;
		m_main_transition = SoundTransition.Cut;
		m_ch_main.Add(m_current_main_source);
	}
	
	/// <summary>
	/// Enqueues the main menu sound.
	/// </summary>
	public void enqueueMenu()
	{
		m_current_main_source = (AudioSource)gameObject.AddComponent("AudioSource");
		m_current_main_source.clip = menu;
		m_current_main_source.loop = true;
		// In Queue mode, the sources already playing in the main channel finish without looping,
		// and then this looping menu source starts.
		m_main_transition = SoundTransition.Queue;
		m_ch_main.Add(m_current_main_source);
	}
	
	/// <summary>
	/// Cut to the menu.
	/// </summary>
	public void cutToMenu()
	{
		// If the menu is already current, the call does nothing, so it never restarts the menu.
		if (m_current_main_source != null && m_current_main_source.clip == menu) return;
		
		m_current_main_source = (AudioSource)gameObject.AddComponent("AudioSource");
		m_current_main_source.clip = menu;
		m_current_main_source.loop = true;
		m_main_transition = SoundTransition.Cut;
		m_ch_main.Add(m_current_main_source);
	}
	
	/// <summary>
	/// Plays the nuke sound.
	/// </summary>
	public void playNuke()
	{
		// The early return only happens if the nuke is current and at full volume. Otherwise a new
		// nuke source Cuts every other background source, including the ambient loops.
		if (m_current_background_source != null && m_current_background_source.clip == nuke && m_current_background_source.volume == 1) return;
		
		m_current_background_source = (AudioSource)gameObject.AddComponent("AudioSource");
		m_current_background_source.clip = nuke;
		m_current_background_source.loop = false;
		m_background_transition = SoundTransition.Cut;
		m_ch_background.Add(m_current_background_source);
	}
	
	/// <summary>
	/// Plays the background channel sound crossfade way.
	/// </summary>
	/// <param name="clip">Clip.</param>
	public void playBackgroundCross(AudioClip clip)
	{
		if (clip == null)
		{
			m_current_background_source = null;
			m_background_transition = SoundTransition.Crossfade;
			return;
		}

		if (m_current_background_source == null || m_current_background_source.clip != clip)
		{
			// The method reuses a source that already holds this clip, for example one still
			// fading out, so it fades back up from its present volume. If there are several
			// matches, the last one wins.
			for (int i = 0; i < m_ch_background.size; ++i)
			{
				if (m_ch_background[i].clip == clip)
				{
					m_current_background_source = m_ch_background[i];
				}
			}
		}

		if (m_current_background_source == null || m_current_background_source.clip != clip)
		{
			m_current_background_source = (AudioSource)gameObject.AddComponent("AudioSource");
			m_current_background_source.clip = clip;
			m_ch_background.Add(m_current_background_source);
			// A new source starts silent so that Crossfade can raise it.
			m_current_background_source.volume = 0;
		}

		m_current_background_source.loop = true;
		m_background_transition = SoundTransition.Crossfade;

	}

	/// <summary>
	/// Updates the track.
	/// </summary>
	/// <param name="situation">Situation.</param>
	public void updateTrack(int situation)
	{
		switch (situation)
		{
			case 0: // end
				if (m_current_main_source != null)
				{
					// The current main source is kept but left without a clip, while Crossfade
					// fades out the other main sources. Negative values other than -1, and values
					// other than 0 and 1, are ignored.
					m_current_main_source.clip = null;
					m_main_transition = SoundTransition.Crossfade;
				}
				break;

			case 1: // win
				if (m_current_main_source == null || m_current_main_source.clip != loop_win)
				{
					// A new source is added only when the win clip is not already current.
					// Otherwise, the transition is simply set to Crossfade again.
					m_current_main_source = (AudioSource)gameObject.AddComponent("AudioSource");
					m_current_main_source.clip = loop_win;
					m_current_main_source.volume = 0;
					m_current_main_source.loop = false;
					m_ch_main.Add(m_current_main_source);
				}
				m_main_transition = SoundTransition.Crossfade;		
				break;

			case -1: // lose
				if (m_current_main_source == null || m_current_main_source.clip != loop_lose)
				{
					m_current_main_source = (AudioSource)gameObject.AddComponent("AudioSource");
					m_current_main_source.clip = loop_lose;
					m_current_main_source.volume = 0;
					m_current_main_source.loop = false;
					m_ch_main.Add(m_current_main_source);
				}
				m_main_transition = SoundTransition.Crossfade;
				break;
		}
	}

	/// <returns>The notification.</returns>
	/// <param name="clip">Clip.</param>
	/// <param name="volume">Volume.</param>
	public AudioSource PlayNotification(AudioClip clip, float volume)
	{ return m_notifications_mute ? null : playSound(clip, volume); }

	/// <returns>The effect.</returns>
	/// <param name="clip">Clip.</param>
	/// <param name="volume">Volume.</param>
	public AudioSource PlayEffect(AudioClip clip, float volume)
	{ return m_background_mute ? null : playSound(clip, volume); }

	/// <summary>
	/// Plays the explosion.
	/// </summary>
	public void playExplosion()
	{ PlayEffect(explosion, 1f); }

	/// <summary>
	/// Plays the doorbell notification sound.
	/// </summary>
	public void playDoorbell()
	{ PlayNotification(doorbell, 1f); }

	/// <summary>
	/// Plays the gong notification sound.
	/// </summary>
	public void playGong()
	{ if(m_notifications_mute) PlayEffect(gong, 1f); else PlayNotification(gong, 1f); }

	/// <summary>
	/// Plays the alarm notification sound.
	/// </summary>
	public void playAlarm()
	{ PlayNotification(alarm, 1f); }
	
	/// <summary>
	/// Plays the message notification sound.
	/// </summary>
	public void playMessage()
	{ PlayNotification(message, 1f); }

	/// <summary>
	/// Mutes the main.
	/// </summary>
	/// <param name="doit">If set to <c>true</c> mute.</param>
	public void muteMain(bool doit)
	{ m_main_mute = doit; }

	/// <summary>
	/// Mutes the background sound.
	/// </summary>
	/// <param name="doit">If set to <c>true</c> mute.</param>
	public void muteBackground(bool doit)
	{ m_background_mute = doit; }
	/// <summary>
	/// Mutes the notifications.
	/// </summary>
	/// <param name="doit">If set to <c>true</c> mute.</param>
	public void muteNotifications(bool doit)
	{ m_notifications_mute = doit; }

	/**
	 * Enums
	 */
	private enum SoundTransition
	{
		Crossfade,
		Queue,
		Cut,
		/// <summary>
		/// None leaves the sources alone. Each frame still applies mute and removes sources that
		/// have stopped playing.
		/// </summary>
		None
	}

}
