// MovingStack.cs and PinTaskCheckResult.cs import these namespaces; nothing of the game lives in them.
namespace Types {
}

namespace Games.SquadLeader {
}
