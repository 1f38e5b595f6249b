/*
 * Two small contracts: one exposes display text, the other a typed identifier.
 */
namespace VelraNo.Models;

public interface ITextRepresentable
{
    string Text { get; }
}

public interface IIdentifiable<T>
{
    T Id { get; }
}
