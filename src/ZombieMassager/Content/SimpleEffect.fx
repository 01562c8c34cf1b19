// Placeholder effect: the parameters Rainbow sets; nothing compiles it here.
float4x4 World;
float4x4 View;
float4x4 Projection;
