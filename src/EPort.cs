/*
 * Names the seven render server ports; CPPContainer binds each to its own client and queue.
 */
namespace MovieMaker.Communication
{
    public enum EPort
    {
        Port9090,
        Port9091,
        Port9099,
        Port9100,
        Port9101,
        Port9102,
        Port9103
    }
}
