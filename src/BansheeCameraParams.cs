/// <summary>
/// Four camera modes: default, last breath, sniper aiming and emote.
/// </summary>
internal enum BansheeCameraParams
{
	DEFAULT,
	LAST_BREATH,
	AIM_SNIPER,
	EMOTE
}
