// Stand-in for the maker's PACNET library for its controllers, which no registry serves.
// CAN2054.cs has `using PACNET;` but uses none of its members, so only the namespace stands here.
namespace PACNET
{
}
