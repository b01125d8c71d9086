/*
 * Filter verdicts; Block is zero, so an unset FilterAction means Block.
 */
namespace WindowsService.Foundation.WfpInterop
{
    enum FilterAction
    {
        Block = 0,  //FWP_ACTION_BLOCK
        Permit = 1, //FWP_ACTION_PERMIT 
    };
}
