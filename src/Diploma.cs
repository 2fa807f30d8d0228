using System;
using UnityEngine;

/// <summary>
/// Lives-like count of diplomas, capped at MaxDiplomas, refilling one per DiplomaGenerationTime
/// minutes and persisted in PlayerPrefs.
/// </summary>
public class Diploma : MonoBehaviour
{
	public const int MaxDiplomas = 5;							// Max number of numberShield diplomas able to hold
	public const int DiplomaGenerationTime = 20;				// Time taken for diploma to be earned (in minutes)
	private DateTime timeForNewDiploma;							// The time when the next diploma will arrive 
	public int numDiplomas;										// Number of numberShield diplomas currently owned
	
	private void Start ()
	{
		// With no saved time, MinValue is parsed back, and Update treats MinValue as "nothing
		// pending".
		DateTime.TryParse (PlayerPrefs.GetString ("timeForNewDiploma", DateTime.MinValue.ToString()),  out timeForNewDiploma);
		// A first run starts the player with the full 5 diplomas.
		numDiplomas = PlayerPrefs.GetInt ("numDiplomas", MaxDiplomas);
	}
	
	public void MaximiseTimeForNewDiploma ()
	{
		// If player has 5 diplomas, then an additional diploma will never be granted so do not bother updating timeForNewDiploma.  
		// If player has less than 5 diplomas, set then time another diploma will be granted.
		if (numDiplomas < MaxDiplomas)
		{
			// Restarts the countdown from now, discarding any partial progress toward the next
			// diploma.
			timeForNewDiploma = DateTime.Now.AddMinutes (DiplomaGenerationTime);
			PlayerPrefs.SetString ("timeForNewDiploma", timeForNewDiploma.ToString ());
		}
	}
	
	public string TimeTillNextDiploma ()
	{
		// Used to display the time left on each numberShield diploma.  
		// Return empty string if can't play game, and don't not want to see what time is left until possible to play.
		if (DateTime.Now < timeForNewDiploma)
		{
			TimeSpan secondsRemaining = timeForNewDiploma - DateTime.Now;
			// Minutes drops whole hours, so only gaps under 60 minutes show correctly; with the
			// 20-minute period, "19:59" is the largest.
			return String.Format("{0:00}:{1:00}", secondsRemaining.Minutes, secondsRemaining.Seconds);
		}
		else
			return String.Empty;
	}
	
	public void LoseDiploma ()
	{
		// A player has just lost a game.
		
		// If they have no Diplomas then just return - nothing to do.
		if (numDiplomas == 0)
			return;
		
		numDiplomas--;
		PlayerPrefs.SetInt ("numDiplomas", numDiplomas);
		
		// If they don't have max number of Diplomas, check if need to setup time for new diploma..
		if (numDiplomas < MaxDiplomas)
			if (DateTime.Now > timeForNewDiploma)
			{
				timeForNewDiploma = DateTime.Now.AddMinutes (DiplomaGenerationTime);
				PlayerPrefs.SetString ("timeForNewDiploma", timeForNewDiploma.ToString ());
			}
	}
	
	// paramater based addDiploma allows you to award any number of Diplomas, but no one can have more than five (5). 
	public void AddDiploma ()
	{
		AddDiploma (1);
	}
	
	public void AddDiploma (int numToAdd)
	{
		// if player has max numberShield diplomas, there is no point adding any, so just return;
		if (numDiplomas == MaxDiplomas)
			return;
		
		// Negative numToAdd is not rejected and can lower the count.
		numDiplomas += numToAdd;
		if (numDiplomas > MaxDiplomas)
			numDiplomas = MaxDiplomas;
		PlayerPrefs.SetInt ("numDiplomas", numDiplomas);
		
		if (numDiplomas < MaxDiplomas)
		{
			//Now chcek whether already had or less than Max number.  If it is less than max number, then set timetomake new one an appropriate time
			timeForNewDiploma = DateTime.Now.AddMinutes (DiplomaGenerationTime);
		}
		else
		{
			// set that can now make a difference immediatly - but also takes care of if adding/refilling many diplomas...
			timeForNewDiploma = DateTime.MinValue;
		}
		PlayerPrefs.SetString ("timeForNewDiploma", timeForNewDiploma.ToString ());
	}
	
	public void RestoreDiplomas ()
	{ 
		// Player bought or watched a video to restore numDiplomas to 5, so now set NumDiploma to 5.
		
		// if already have max diplomas, no need to restore, so just return
		if (numDiplomas >= MaxDiplomas)
			return;
		
		numDiplomas = MaxDiplomas;
		PlayerPrefs.SetInt ("numDiplomas", numDiplomas);
		// MinValue stops Update from adding more diplomas.
		timeForNewDiploma = DateTime.MinValue;
		PlayerPrefs.SetString ("timeForNewDiploma", timeForNewDiploma.ToString ());
	}
	
	void Update ()
	{
		// If DateTime is equal to DateTime.MinValue then nothing to do, as have already given out maximum number of diplomas. 
		if (timeForNewDiploma == DateTime.MinValue)
			return;
		
		// Check time of most recent diploma production, and given an extra for each diploma gernation that has occured since then.
		// Also need to update the next time for new diploma to be accurate, so remainder time is less than 20 mins (1200s).
		if (DateTime.Now > timeForNewDiploma)
		{
			TimeSpan difference = DateTime.Now - timeForNewDiploma;
			int diplomasToBeGiven;  // Number of diplomas to be awarded because game has updated after the time so they should have earned them
			
			// Skillfull calculations.  Add one for first one, then normal calc for number to follow 1200 (20 mins).  e.g. if 2500 then 3 diplomas (1 + (2500 /1200))		
			diplomasToBeGiven = 1 + (int)difference.TotalSeconds / (DiplomaGenerationTime * 60);
			
			numDiplomas += diplomasToBeGiven;
			
			if (numDiplomas > MaxDiplomas)
			{
				numDiplomas = MaxDiplomas;
				// Clamped to the cap, so leftover time is dropped and the timer stops.
				timeForNewDiploma = DateTime.MinValue;   // so calculations are not recalculated.   
			}
			else
			{	// Do a calculation to get the new timeForNextDiploma to be accurate.
				int y;  
				// Seconds past the last earned diploma, always under 1200; at 2500 s with 3 given,
				// 2500 - 2*1200 = 100.
				y = (int)difference.TotalSeconds - (diplomasToBeGiven - 1) * DiplomaGenerationTime * 60; // seconds between time they earned the one after the ones they got
				
				// timeForNewDiploma should not be DateTime.Now, but it should be Time.Now + 20mins - remainder.
				timeForNewDiploma = DateTime.Now.AddMinutes (DiplomaGenerationTime).AddSeconds (y * -1);
			}
			// Update PlayerPrefs with new values
			PlayerPrefs.SetInt ("numDiplomas", numDiplomas);
			PlayerPrefs.SetString ("timeForNewDiploma", timeForNewDiploma.ToString ());
		}
	}
}
