using System;
using Torverex.Base.Utils;
using Xunit;

namespace Torverex.Tests.Base
{
  public class RgbMathExpressionCalculatorTests
  {
    [Fact]
    public void ComputesCompiledExpressionWithMathFunctions()
    {
      var calculator = new RgbMathExpressionCalculator();
      Assert.False(calculator.IsExpressionCompiled);
      Assert.Throws<InvalidOperationException>(() => calculator.EvaluateExpression());

      calculator.CompileExpression("Max(0.25, 0.5) * 2 + Sqrt(16)");
      Assert.True(calculator.IsExpressionCompiled);
      Assert.Equal(5.0, calculator.EvaluateExpression(), 6);
    }

    [Fact]
    public void ValidationRejectsEmptyAndBrokenExpressions()
    {
      Assert.True(RgbMathExpressionCalculator.ValidateExpression("1.5 * 2", out string message));
      Assert.Equal(string.Empty, message);
      Assert.False(RgbMathExpressionCalculator.ValidateExpression(string.Empty, out message));
      Assert.False(string.IsNullOrEmpty(message));
      Assert.False(RgbMathExpressionCalculator.ValidateExpression("1 +* (", out message));
      Assert.False(string.IsNullOrEmpty(message));
    }
  }
}
