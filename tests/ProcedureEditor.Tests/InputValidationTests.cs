/*
 * Checks single-step input validation. A helper builds an InputStep of the given type and tightens
 * its Parameter according to that type. Each case splits its '|'-separated text into values, runs
 * ValidationUtils.Validate with the invariant culture, and compares the first error message, or
 * success when no message is expected. A separate case shows that an optional step accepts empty
 * input.
 */
using System;
using System.Globalization;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Validation;
using Xunit;

namespace ProcedureEditor.Tests
{
    public class InputValidationTests
    {
        /// <summary>
        /// Text: e-mail, 3 to 20 characters. Numeric: 0 to 100. DateTime: within 2026. Selection:
        /// one choice. Checklist: two entries. Values are separated by '|'.
        /// </summary>
        private static InputStep Step(InputType type)
        {
            var step = new InputStep(new Procedure()) { InputType = type };
            // Matches on whatever parameter object the step holds once InputType is set. Types
            // with no case here, such as Selection, Barcode and Photo, keep their default
            // settings.
            switch (step.Parameter)
            {
                case TextParameter text:
                    text.ConstraintType = TextConstraintType.Email;
                    text.MinLength = 3;
                    text.MaxLength = 20;
                    break;
                case RangeParameter range:
                    // This only switches checking on, so the 0..100 bounds in the expected message
                    // come from the parameter's own values.
                    range.RangeCheck = true;
                    break;
                case DateTimeParameter date:
                    date.EnableMin = date.EnableMax = true;
                    date.MinimumDate = new DateTime(2026, 1, 1);
                    // The case "2026-12-31 17:45" must pass, so a time later on this maximum day
                    // is still allowed.
                    date.MaximumDate = new DateTime(2026, 12, 31);
                    break;
                case ChecklistParameter checklist:
                    checklist.Choices = new[] { "Gloves", "Goggles" };
                    break;
            }
            return step;
        }

        [Theory]
        [InlineData(InputType.Text, "", "Text is required")]
        [InlineData(InputType.Text, "ab", "Text is shorter than the minimum length, 3")]
        [InlineData(InputType.Text, "someone-at-example", "Email is not formatted correctly")]
        [InlineData(InputType.Text, "someone@example.com", null)]
        [InlineData(InputType.Numeric, "lots", "Entered text is not recognized as a valid number")]
        [InlineData(InputType.Numeric, "150", "Number is not within valid range of 0..100")]
        [InlineData(InputType.Numeric, "42.5", null)]
        [InlineData(InputType.DateTime, "yesterday", "Date is not valid")]
        [InlineData(InputType.DateTime, "2025-06-01", "Date/time is before allowed value")]
        [InlineData(InputType.DateTime, "2026-12-31 17:45", null)]
        [InlineData(InputType.Selection, "Open|Closed", "Please make exactly one selection, no more, no less")]
        [InlineData(InputType.Checklist, "Gloves", "Too few entries are in the list, at least 2 required")]
        [InlineData(InputType.Barcode, "", "Barcode value is required")]
        [InlineData(InputType.Photo, "", "Photo is required")]
        public void InputValuesAreCheckedAgainstTheStep(InputType type, string values, string expected)
        {
            // Split turns "Open|Closed" into two values and "" into one empty value, which is the
            // input the required-field cases rely on.
            var result = ValidationUtils.Validate(CultureInfo.InvariantCulture, Step(type), values.Split('|'), null);

            Assert.Equal(expected == null, result.Success);
            // Errors?[0] gives null only when Errors is null, so a success must carry no error
            // list and a failure must put the expected message first.
            Assert.Equal(expected, result.Errors?[0]);
        }

        [Fact]
        public void AnOptionalStepMayStayEmpty()
        {
            var step = Step(InputType.Numeric);
            step.IsOptional = true;

            // Uses the overload that takes one string; with IsOptional set, empty text passes even
            // though the range check is on.
            Assert.True(ValidationUtils.Validate(CultureInfo.InvariantCulture, step, "").Success);
        }
    }
}
