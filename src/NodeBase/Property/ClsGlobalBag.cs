/*
 * One application-wide Hashtable: the private constructor leaves the static instance from
 * EftGetInstance as the only bag.
 */
using System;
using System.Collections;

namespace Node.DEAdapter.NodeBase.Property
{  
  [Serializable]
  public class ClsGlobalBag : Hashtable
  {
    private static ClsGlobalBag eftBag = new ClsGlobalBag();
    private ClsGlobalBag(){}
    public static ClsGlobalBag EftGetInstance()
    {
      return eftBag;
    }
  }
}
