/*
 * Enumerations shared by the managed catalogue wrapper and its native calls. They cover node
 * kinds, parameter kinds, attribute selectors and result codes.
 */
namespace Vector.MOST
{
#pragma warning disable 1591
    public enum FCatNodeType
    {
        Undefined, MostFCat, FBlock, Instance, Function, Operation, Param, EnumValue
    }

    public enum ParameterType
    {
        Bit = 1, StreamCase = 2
    }

    public enum FCatAttr
    {
        NodeType, ParamType, Name, Id, Description, FCatAbsPath, SequenceEnumName, ParamAddressSym, BitDescFalse,
        BitDescTrue, FunctionType, OpType, ParamIsDescriptionParam, FunctionId, FBlockInstanceFirstRead
    }

    public enum FCatResult
    {
        /// <summary>
        /// Ok is the first member, so it has the value zero, and a default FCatResult reads as Ok.
        /// </summary>
        Ok, InvalidHandle, NoAttr, NoNode, FileError
    }
#pragma warning restore 1591
}
