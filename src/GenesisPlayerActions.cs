/*
 * Defines one player's InControl action set: seventeen single actions, plus a two-axis Move built
 * from the four directional actions. CreateWithDefaultBindings builds a set and installs listen
 * callbacks. Those callbacks cancel rebinding on Escape and log bindings that are added or
 * rejected.
 */
using InControl;

public class GenesisPlayerActions : PlayerActionSet
{
	public PlayerAction Skill;
	public PlayerAction Hit;
	public PlayerAction Jump;
	public PlayerAction X;
	public PlayerAction Y;
	public PlayerAction Z;
	public PlayerAction L2;
	public PlayerAction Option;
	public PlayerAction Menu;

	/// <summary>
	/// These four actions are registered as "Move Left", "Move Right", "Move Up" and "Move Down",
	/// and they also drive Move below.
	/// </summary>
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;

	public PlayerTwoAxisAction Move;

	public PlayerAction Back;

	public PlayerAction C1;

	public PlayerAction C2;

	public PlayerAction C3;
	public GenesisPlayerActions()
	{
		Skill = CreatePlayerAction("Skill");
		Hit = CreatePlayerAction("Hit");
		Jump = CreatePlayerAction("Jump");
		X = CreatePlayerAction("X");
		Y = CreatePlayerAction("Y");
		Z = CreatePlayerAction("Z");
		L2 = CreatePlayerAction("L2");
		Option = CreatePlayerAction("Option");
		Menu = CreatePlayerAction("Menu");
		Left = CreatePlayerAction("Move Left");
		Right = CreatePlayerAction("Move Right");
		Up = CreatePlayerAction("Move Up");
		Down = CreatePlayerAction("Move Down");
		// The arguments are negative X, positive X, negative Y, positive Y, so Down gives negative
		// Y and Up gives positive Y. All four actions must exist before this call.
		Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
		Back = CreatePlayerAction("Back");
		C1 = CreatePlayerAction("C1");
		C2 = CreatePlayerAction("C2");
		C3 = CreatePlayerAction("C3");
	}

	public static GenesisPlayerActions CreateWithDefaultBindings()
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.CONTROL, "Genesis create with default binding");
		var playerActions = new GenesisPlayerActions();
        // When listening finds Escape, the listen is stopped and false is returned, so Escape is
        // never bound. Any other binding that is found is accepted.
        playerActions.ListenOptions.OnBindingFound = (action, binding) => {
            if (binding == new KeyBindingSource(Key.Escape)) {
                action.StopListeningForBinding();
                return false;
            }
            return true;
        };

        // These loggers are added with +=, while OnBindingFound above is assigned with = and
        // replaces any earlier handler.
        playerActions.ListenOptions.OnBindingAdded += (action, binding) => {
            PhoenixDebug.Log(PhoenixDebug.LogTag.CONTROL, "Binding added: " + binding.DeviceName + ": " + binding.Name);
        };

        playerActions.ListenOptions.OnBindingRejected += (action, binding, reason) => {
            PhoenixDebug.Log(PhoenixDebug.LogTag.CONTROL, "Binding rejected: " + reason);
        };
		return playerActions;
	}
}
