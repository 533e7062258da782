/*
 * Both enums have implicit values that count up from 0 in declaration order.
 */
namespace MelroNo
{
    public enum CmdListEnum
    {
        cmdESC,
        cmdLGN,
        cmdPWD,
        cmdEND0,
        cmdEXT,
        cmdEND,
    }

    public enum ExFileTypeEnum
    {
        fileUNK,
        fileAPN,
        fileDFP,
        fileOFL,
        fileSSID,
        fileRFID,
    }
}
