/*
 * Holds a user's play counters as public integers that all start at zero. The constructor adds no
 * setup, so callers fill the fields directly.
 */
using LitJson;
using BestHTTP;
 

public class UserStats
{

	public int cardsWon = 0;
	public int cardsPlayed = 0;
	public int instantCardsWon = 0;
	public int instantCardsPlayed = 0;
	public int presetinstantCardsWon = 0;
	public int presetinstantCardsPlayed = 0;
	public int overallCardsWon = 0;
	public int overallCardsPlayed = 0;
	public int matchesPlayed = 0;
	public int matchesVisited = 0;
	public int pointsPerGame = 0;

	public UserStats ()
	{
		

	}
}
