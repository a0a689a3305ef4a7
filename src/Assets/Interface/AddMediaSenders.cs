/*
 * Keeps a list of GUIDs that can be added, removed and tested for membership. Add does not check
 * for duplicates, so a GUID added twice is still present after one Remove, because Remove drops
 * only the first match.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.Assets.Interface
{
    public class AddMediaSenders
    {
        public void Add(Guid id)
        {
            this._senderList.Add(id);
        }

        public void Remove(Guid id)
        {
            this._senderList.Remove(id);
        }

        public bool Contains(Guid id)
        {
            foreach( Guid guid in this._senderList )
            {
                if( guid == id )
                {
                    return true;
                }
            }
            return false;
        }


        private IList<Guid> _senderList = new List<Guid>();
    }
}
