/*
 * Serves a stored logo thumbnail as an image. The route handler copies route values into
 * HttpContext.Items, ParameterValues reads the logo id and size from there, and Generate looks up
 * the thumbnail by that id. It writes the stored bytes with a MIME type taken from their content,
 * or writes a 1×1 PNG when no thumbnail or an empty one is stored. Both cases answer with status
 * 200.
 */
using System;
using System.Web;
using Flow.Blade.Common;
using Flow.Common;
using Flow.FlowCode.Logos;

namespace Flow.Blade.LogoMedia {
  public class Generator : Flow.Blade.Common.Generator {
    public void Generate(HttpContext context, ParameterValues pv) {
      // This default only remains if neither image branch below replaces it.
      context.Response.ContentType = "text/plain";
      var Response = context.Response;

      if( pv.LogoId >= 0 ) {
        var logoThumbDao = new LogoThumbDAO();
        var logoThumb = logoThumbDao.GetLogoThumb( Convert.ToUInt32( pv.LogoId ) );
        if( logoThumb != null && logoThumb.Thumbnail != null && logoThumb.Thumbnail.Length > 0 ) {
          // serve the logo
          Response.ClearContent();
          Response.StatusCode = 200;
          Response.ContentType = ImageHelper.GetMimeType(logoThumb.Thumbnail);
          Response.BinaryWrite( logoThumb.Thumbnail );
        }
        else
        {
          // serve transparent image
          Response.ClearContent();
          Response.StatusCode = 200;
          Response.ContentType = "image/png";
          ImageHelper.WriteEmptyImg( 1, 1, Response.OutputStream );
        }
      } else {
        Response.StatusCode = 400;
        Response.End();
      }
    }

    public class ParameterValues : Flow.Blade.Common.ParameterValues {
      public UInt32 LogoId;
      public Boolean IsThumbnail;

      public ParameterValues(HttpContext context)
        : base(context) {
        // Reads the route value "logoID" and drops everything from the last dot, so "123.png"
        // parses as 123. A leading dot, as in ".png", is kept because only a dot past the first
        // character counts. Text that does not parse leaves LogoId at 0, because TryParse writes 0
        // to its out argument on failure.
        if( context.Items.Contains( "logoID" ) && context.Items[ "logoID" ] != null ) {
          var str = context.Items[ "logoID" ].ToString();
          var c = str.LastIndexOf( '.' );
          if( c > 0 ) {
            str = str.Substring( 0, c );
          }
          UInt32.TryParse( str, out LogoId );
        }
        if( context.Items.Contains( "size" ) && context.Items[ "size" ].ToString() == "thumb" ) {
          IsThumbnail = true;
        }
      }
      public ParameterValues() {

      }

    }
  }
}
