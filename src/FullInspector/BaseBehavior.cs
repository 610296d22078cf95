/*
 * Fixes Full Inspector behaviours to its Full Serializer backend.
 */
namespace FullInspector {
  public abstract class BaseBehavior : BaseBehavior<FullSerializerSerializer> {
  }
}
