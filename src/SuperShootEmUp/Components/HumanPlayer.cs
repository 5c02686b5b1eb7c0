/*
 * Player driven by the keyboard or by a target. KeyDown and KeyUp keep _keyState as an ordered,
 * duplicate-free list of held arrow keys and Space. Each Update tick reads that list to turn, pick
 * a forward or backward direction and fire, then runs the energy, powerup and immunity updates.
 * SetTarget and SetEnemy aim at a point or an enemy, and SetPath turns a chain of pathfinding
 * cells into pixel waypoints.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

namespace SuperShootEmUp.Components
{
    public class HumanPlayer : Player
    {
        /// <summary>
        /// Waypoints in pixels, ordered from the start cell to the end cell and rebuilt on each
        /// SetPath call.
        /// </summary>
        private List<Point> _path = new List<Point>();
        /// <summary>
        /// Held keys in the order they were first pressed; UpdateKeyState keeps each key in it at
        /// most once.
        /// </summary>
        private List<Key> _keyState = new List<Key>();
        private Point? _targetPoint = null;

        public Point? TargetPoint
        {
            get { return _targetPoint;}
            set
            {
                _targetPoint = value;
            }
        }

        private double _targetAngle = 0;

        public double TargetAngle
        {
            get { return _targetAngle;}
            set
            {
                _targetAngle = value;
            }
        }

        public HumanPlayer(string image, int count, int frameDelay) 
            : base(image, count, frameDelay)
        {
        }

        public override void Reset()
        {
            base.Reset();
        }

        public void ResetForNewLevel()
        {
            // Sets HP and the health bar to 1 and drops any held keys, so input from the last
            // level does not carry over.
            HP = 1;
            if (_health != null)
            {
                _health.Value = 1;
            }
            _keyState = new List<Key>();
        }

        public override void SetEnemy(Destructable enemy)
        {
            // Aims at the enemy's x and y each minus 16.
            int newX = (int)enemy.x - 16;
            int newY = (int)enemy.y - 16;
            SetTarget(new Point(newX, newY));
            // Enemy must be assigned after SetTarget, because SetTarget clears it; the point
            // target is then cleared so the enemy replaces it.
            Enemy = enemy;
            _targetPoint = null;
        }

        public void InitAtPosition()
        {
            _targetPoint = new Point(x, y);
            Enemy = null;
        }

        public void SetTarget(Point p)
        {
            _targetAngle = Common.CalculateAngle(new Point(x, y), p);
            _targetPoint = p;
            Enemy = null; // call before assining the Enemy.

            // Remote players snap their rotation to the target angle and start moving; local ones
            // are stopped.
            if (IsRemote)
            {
                Rotation = _targetAngle;
                Start();
            }
            else
                Stop();
        }

        public override void Update()
        {
            UpdateMovement();
            UpdateFiring();
            UpdateEnergyRecovery();
            UpdatePowerups();
            UpdateImmunity();
        }

        public void SetPath(CellRef endCell, bool firstPath)
        {
            CellRef current = endCell;
            _path.Clear();

            // Walks Parent links back from the end cell and inserts each point at the front, so
            // the list runs start to end; cell (3, 2) becomes (3 × CellWidth, 2 × CellHeight).
            while (current != null)
            {
                _path.Insert(0, new Point(current.X * PathFindingMap.CellWidth, current.Y * PathFindingMap.CellHeight));
                current = current.Parent;
            }
            // With firstPath the player jumps to the first waypoint and faces the second if there
            // is one; a null endCell leaves _path empty, so firstPath needs a non-null cell.
            if (firstPath)
            {
                x = _path[0].X;
                y = _path[0].Y;
                if (_path.Count > 1)
                    Rotation = Common.CalculateAngle(new Point(x, y), _path[1]);
            }

            Start();
        }

        public void KeyDown(Key key)
        {
            // Only the arrow keys and Space are tracked; any other key is ignored.
            switch (key)
            {
                case Key.Left:
                case Key.Up:
                case Key.Down:
                case Key.Right:
                    UpdateKeyState(key, true);
                    break;

                case Key.Space:
                    UpdateKeyState(key, true);
                    break;
            }
        }

        public void KeyUp(Key key)
        {
            switch (key)
            {
                case Key.Left:
                case Key.Up:
                case Key.Down:
                case Key.Right:
                    UpdateKeyState(key, false);
                    break;

                case Key.Space:
                    UpdateKeyState(key, false);
                    break;
            }

            // Acceleration falls to 0.2 when the last tracked key is released; UpdateMovement sets
            // it back to 1 at the start of every tick.
            if (_keyState.Count == 0)
            {
                Acceleration = 0.2;
            }
        }

        public override void ForceTurnLeft()
        {
            ForceTurn(Moving.Left);
        }

        public override void ForceTurnRight()
        {
            ForceTurn(Moving.Right);
        }

        public override void Died(object source)
        {
            base.Died(source);
            // Clearing held keys stops input that was down at the moment of death from continuing
            // afterwards.
            _keyState.Clear();
        }

        private void ForceTurn(Moving moving)
        {
            Point newPosition = new Point();
            double angle = Rotation;

            if (moving == Moving.Left)
            {
                // The turn step grows with speed: TurningSpeed + Speed.Y + Acceleration, so 3 + 2
                // + 1 turns by 6.
                angle -= (TurningSpeed + (Speed.Y + Acceleration));
            }
            else
            {
                angle += (TurningSpeed + (Speed.Y + Acceleration));
            }

            Rotation = angle;

            GetNextPosition(newPosition, angle, true);
        }

        private void UpdateMovement()
        {
            Point direction = new Point();
            Point newPosition = new Point();
            double angle = Rotation;
            int count = _keyState.Count;
            // Either Space in the list or a held Control key makes the player fire.
            bool isFiring = _keyState.Contains(Key.Space);

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                isFiring = true;

            Direction = new Point();
            Moving = Moving.None;

            Acceleration = 1;

            // Keys are read newest first. If Up and Down are both held, the one pressed first is
            // applied last and wins. Left and Right each add their step to the angle, so holding
            // both cancels out.
            for (int i = count - 1; i >= 0; i--)
            {
                switch (_keyState[i])
                {
                    case Key.Up:
                        direction = GetDirection(new Point(0, -1));
                        Moving = Moving.Forward;
                        break;

                    case Key.Down:
                        direction = GetDirection(new Point(0, 1));
                        Moving = Moving.Backward;
                        break;

                    case Key.Left:
                        angle -= (TurningSpeed + Acceleration);
                        Moving = Moving.Left;
                        break;

                    case Key.Right:
                        angle += (TurningSpeed + Acceleration);
                        Moving = Moving.Right;  
                        break;
                }

                // Every non-Space key recomputes the next position from the current direction and
                // the angle so far, so the position used is the one computed for the
                // earliest-pressed key.
                if (_keyState[i] != Key.Space)
                {
                    Direction = direction; // <= is important
                    newPosition = GetNextPosition(direction, angle, false);
                }
            }

            if (isFiring)
            {
                Fire(false);
            }

            Direction = direction; // <= is important
            // The position changes only when Up or Down produced a non-zero direction; turning
            // alone moves nothing here.
            if (Direction.X != 0 || Direction.Y != 0)
                SetNewPosition(newPosition);
        }

        /// <summary>
        /// This override accepts every proposed position.
        /// </summary>
        protected override bool CheckPosition(ref Point newPosition, double scope)
        {
            return true;
        }

        private void UpdateKeyState(Key key, bool down)
        {
            // A key already in the list is removed on release and left alone on a repeated press,
            // so key repeat never duplicates it; releasing a key that is not in the list changes
            // nothing.
            for (int i = _keyState.Count - 1; i >= 0; i--)
            {
                if (_keyState[i] == key)
                {
                    if (!down)
                        _keyState.RemoveAt(i);
                    return;
                }
            }

            if (down)
            {
                _keyState.Add(key);
            }
        }
    }
    
}
