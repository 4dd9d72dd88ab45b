using System;
using weldaVo.Utilities;
using weldaVo.Work.Link;

namespace weldaVo.iwlBackground
{
   /// <summary>
   /// process iwl POST from third party integration
   /// </summary>
   public class PostIwlHandler : HttpIwlHandler
   {
     /// <summary>
     /// instance creation method that can be replaced with an alternative for unit testing or code coverage purpose
     /// </summary>
     public new static Func<LinkHandler<string>> CreateInstance { get; set; } = () => { return new PostIwlHandler(); };

     /// <summary>
     /// override base to return instance of LinkPostIwl
     /// </summary>
     protected override LinkBase ParseLink(string linkInput)
     {
        // parse the link input
        LinkBase link = LinkPostIwl.CreateInstance(true);

        // Same as the base handler, but the link is parsed as a JSON body by LinkPostIwl,
        // protected by default.
        if (!link.Parse(linkInput))
        {
           throw new InvalidOperationException("invalid IWL link '" + linkInput + "'");
        }

        return link;
     }
   }
}
