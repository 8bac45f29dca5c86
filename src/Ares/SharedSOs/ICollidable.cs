/*
 * Lets a type expose its CollisionData through one getter.
 */
namespace LansaLix.Ares.SharedSOs {
public interface ICollidable {
	CollisionData GetCollisionData();
}
}
