/*
 * Save choice: 表示分 is 0 and 全部 is 1.
 */
namespace FmTreeView
{
    enum Enm保存様
    {
        表示分,
        全部,
    }
}
