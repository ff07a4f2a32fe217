/*
 * Base page with data-binding helpers. The Eval variants evaluate an expression on the current
 * data item and pass the result to the Nullable variants. Those map null and DBNull to "" or to a
 * caller default before HTML-encoding or converting.
 */
using System;
using System.Web.UI;

namespace Flow {
  public class GalbeVik_Page : Page {

    protected void Page_PreInit(object sender, EventArgs e) {

    }

    protected string HtmlEncodeEval(string expression) {
      var result = this.Eval(expression);
      return HtmlEncodeNullable(result);
    }

    protected string HtmlEncodeNullable(object value) {
      if (value == null || value == DBNull.Value) {
        return "";
      }
      return this.Server.HtmlEncode(Convert.ToString(value));
    }

    protected bool ToBoolEval(string expression, bool defaultValue) {
      var result = this.Eval(expression);
      return ToBoolNullable(result, defaultValue);
    }

    protected bool ToBoolNullable(object value, bool defaultValue) {
      if (value == null || value == DBNull.Value) {
        return defaultValue;
      } else {
        // Convert.ToBoolean throws for text other than "True" or "False", so "1" or "yes" fail
        // here.
        return Convert.ToBoolean(value);
      }
    }

  }
}
