using UnityEngine;
using Xunit;

public class SaveTests
{
	[Fact]
	public void SaveDataRoundTripsThroughPlayerPrefs()
	{
		TestGame.Start();
		GameSaveData data = new GameSaveData { finishedGame = true, musicToggle = false, levelStates = new[] { LEVEL_STATE.COMPLETED, LEVEL_STATE.SKIPPED }, levelSecretStates = new[] { 0, 1 } };
		PlayerPrefsSerializer.Save("roundTrip", data);
		GameSaveData back = PlayerPrefsSerializer.Load<GameSaveData>("roundTrip");
		Assert.True(back.finishedGame);
		Assert.False(back.musicToggle);
		Assert.True(back.sfxToggle);
		Assert.Equal(new[] { LEVEL_STATE.COMPLETED, LEVEL_STATE.SKIPPED }, back.levelStates);
		Assert.Equal(new[] { 0, 1 }, back.levelSecretStates);
		Assert.Null(PlayerPrefsSerializer.Load<GameSaveData>("missing"));
	}
}
