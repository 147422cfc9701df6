/// <summary>
/// Lists judgement kinds, grouped by the markers kGeneralMethod, kUserMethod and kSystemMethod that
/// close each group.
/// </summary>
public enum BrainJudge {
	Thinking,
	Stay,
	Walk,
	Hand,
	Use,
	Throwing,
	Call,
	kGeneralMethod,
	Foot,
	Put,
	Direction,
	Check,
	Help,
	Swap,
	Sort,
	Give,
	ItemSub,
	ItemMenu,
	ItemCursor,
	SystemMenu,
	kUserMethod,
	GoalFound,
	SpecialAct,
	OptionAct,
	kSystemMethod,
}
