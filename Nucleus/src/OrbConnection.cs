using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Nucleus
{
    class OrbConnection
    {
        /// <summary>
        /// Active is declared first, so default(ConnState) is Active; the constructor must set
        /// Inactive explicitly or new connections would start active.
        /// </summary>
        public enum ConnState { Active, Inactive };
        public ConnState State { get; set; }

        //For animation purposes
        public int Frame { get; set; }

        //Connection's OwnerCoord, Only used for display purposes to avoid
        //Costly redraws of the board.
        public Point StartSpace { get; set; }

        //Connection's OtherCoord, Only used for display purposes to avoid
        //costly redraws of the board.
        public Point EndSpace { get; set; }

        public OrbConnection()
        {
            State = ConnState.Inactive; //0 is active, 1 is inactive
            // (-1, -1) marks no board cell assigned, since real cells are non-negative.
            StartSpace = new Point(-1, -1);
            EndSpace = new Point(-1, -1);
            Frame = 0;
        }
    }
}
