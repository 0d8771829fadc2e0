// Stand-in for the Spine runtime: only its namespace, which GameController imports.
namespace Spine.Unity
{
}
