// Placeholder effect: the parameters Game1 sets; nothing compiles it here.
float4x4 Bones[9];
float4x4 View;
float4x4 Projection;
float3 CamPos;
float Speed;
float Power;
float Time;
