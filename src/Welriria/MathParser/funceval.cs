/*
 * Types for parser-callable code: parameters yield IConvertible, double or string values;
 * functions take a parameter array and report their parameter count; delegates cover one-parameter
 * and two-parameter functions and variable lookups.
 */
using System;

namespace Welriria.MathParser
{
    public enum STR_CONCAT_OP { PLUS, AMPERSAND }

    public delegate double TwoParamFunc(IParameter x, IParameter y);

    public delegate double OneParamFunc(IParameter x);

    public delegate IConvertible VariableDelegate(MathParser parser, string varName);
    
    public interface IParameter
    {
        IConvertible GetValue();
        double GetValueAsDouble();
        string GetValueAsString();
    }

    public interface IFunction
    {
        IConvertible Run(IParameter[] p);
        int GetNumberOfParams();
    }
}
